using System.Numerics;

namespace calnera.browser.Utils
{
    /// <summary>Matrices of the 3D camera: conversion from and to the host's matrix and the camera's view and translation.</summary>
    public static class MatrixOperations
    {
        public static Matrix4x4 ConvertFromInteropMatrix(calnera.browser.interop.Matrix m)
        {
            return new Matrix4x4(
                (float)m.M11, (float)m.M12, (float)m.M13, (float)m.M14,
                (float)m.M21, (float)m.M22, (float)m.M23, (float)m.M24,
                (float)m.M31, (float)m.M32, (float)m.M33, (float)m.M34,
                (float)m.M41, (float)m.M42, (float)m.M43, (float)m.M44);
        }

        public static calnera.browser.interop.Matrix ConvertToInteropMatrix(Matrix4x4 m)
        {
            return new calnera.browser.interop.Matrix(
                m.M11, m.M12, m.M13, m.M14,
                m.M21, m.M22, m.M23, m.M24,
                m.M31, m.M32, m.M33, m.M34,
                m.M41, m.M42, m.M43, m.M44);
        }

        /// <summary>Where the model transform puts the volume's origin (its translation part).</summary>
        public static Vector3 CalculateVolumeOrigin(Matrix4x4 modelTransform)
        {
            return modelTransform.Translation;
        }

        /// <summary>The view matrix of a camera at the eye looking at the center.</summary>
        public static Matrix4x4 GenerateViewMatrix(Vector3 eye, Vector3 center, Vector3 up)
        {
            return Matrix4x4.CreateLookAt(eye, center, up);
        }

        public static Matrix4x4 GenerateTranslationMatrix(Vector3 translation)
        {
            return Matrix4x4.CreateTranslation(translation);
        }
    }
}
