/*
 * Produces in-between camera states for storyboard playback from keyframe cameras. Each public
 * interpolation first converts its CameraProperties0301 inputs with FromEve, which transposes the
 * model transformation and decomposes it into a normalized rotation quaternion and a translation.
 * It then blends those fields and rebuilds a CameraProperties by reversing the steps (rotation
 * times translation, then transposed) before wrapping the result in a new CameraProperties0301.
 * Interpolate blends two cameras using linear points, arcing direction vectors and Slerp, while
 * InterpolateCRS blends four consecutive cameras with Catmull-Rom curves over the segment between
 * the second and third. SaveQuaternionsAsJson serializes the decomposed rotations of keyframe
 * bookmarks.
 */
using System;
using calnera.eve;
using calnera.eve.support;
using calnera.eveviewer.bookmarks;
using SharpDX;
using Newtonsoft;
using Newtonsoft.Json;
using System.Linq;

namespace calnera.eveviewer.storyboard
{
    static class CameraInterpolation
    {
        public static string SaveQuaternionsAsJson(System.Collections.Generic.IEnumerable<Keyframe> keyframes)
        {
            // Each bookmark camera goes through FromEve, so the array holds one normalized model
            // rotation per keyframe in input order; a matrix that fails to decompose contributes a
            // zero quaternion.
            return Newtonsoft.Json.JsonConvert.SerializeObject(keyframes.Select(k => InternalCamera.FromEve(k.Bookmark.Camera0301).BaseModelRotation).ToArray());
        }

        /// <summary>
        /// Moves a translation held in the fourth column (M14, M24, M34) into the fourth row (M41
        /// to M43), copies the upper 3x3 block unchanged, clears the fourth column and sets M44 to
        /// 1. For example, M14 = 5 ends up as M41 = 5 with M14 = 0.
        /// </summary>
        public static SharpDX.Matrix ToDX(this SharpDX.Matrix matrix)
        {
            var result = new SharpDX.Matrix();
            result.M11 = (float)matrix.M11;
            result.M12 = (float)matrix.M12;
            result.M13 = (float)matrix.M13;
            result.M14 = 0.0f;
            result.M21 = (float)matrix.M21;
            result.M22 = (float)matrix.M22;
            result.M23 = (float)matrix.M23;
            result.M24 = 0.0f;
            result.M31 = (float)matrix.M31;
            result.M32 = (float)matrix.M32;
            result.M33 = (float)matrix.M33;
            result.M34 = 0.0f;
            result.M41 = (float)matrix.M14;
            result.M42 = (float)matrix.M24;
            result.M43 = (float)matrix.M34;
            result.M44 = 1.0f;

            return result;
        }

        /// <summary>
        /// This function interpolates the passed cameras based on the ratio passed.
        /// The result is either equal to p1 (ratio = 0), p2 (ratio = 1) or an 
        /// interpolated camera based on the ratio. Keep in mind, that the translation
        /// vectors of the cameras have to be valid.
        /// </summary>
        public static CameraProperties0301 InterpolateCRS(CameraProperties0301 p0, CameraProperties0301 p1, CameraProperties0301 p2, CameraProperties0301 p3, float ratio)
        {
            // See whether we have an interpolated section - if not, we are already finished
            InternalCamera cam0 = InternalCamera.FromEve(p0);
            InternalCamera cam1 = InternalCamera.FromEve(p1);
            InternalCamera cam2 = InternalCamera.FromEve(p2);
            InternalCamera cam3 = InternalCamera.FromEve(p3);

            InternalCamera target_camera;
            // InternalCamera.Equals compares every field exactly. When both segment ends match,
            // the spline is skipped and that camera is used as is, whatever p0 and p3 hold.
            if (cam1.Equals(cam2)) {
                target_camera = cam1;
            } else {
                target_camera = InterpolateCameraCRS(cam0, cam1, cam2, cam3, ratio);
            }

            CameraProperties target_position;
            target_position = new CameraProperties();
            // Vectors are copied field by field back into CameraProperties, and ProjectionFactor
            // is narrowed from double to float.
            target_position.Position = new SharpDX.Vector3((float)target_camera.Position.X, (float)target_camera.Position.Y, (float)target_camera.Position.Z);
            target_position.Up = new SharpDX.Vector3((float)target_camera.UpDirection.X, (float)target_camera.UpDirection.Y, (float)target_camera.UpDirection.Z);
            target_position.Right = new SharpDX.Vector3((float)target_camera.RightDirection.X, (float)target_camera.RightDirection.Y, (float)target_camera.RightDirection.Z);
            target_position.Front = new SharpDX.Vector3((float)target_camera.ViewDirection.X, (float)target_camera.ViewDirection.Y, (float)target_camera.ViewDirection.Z);
            target_position.ProjectionFactor = (float)target_camera.ProjectionFactor;
            target_position.ModelCenter = new SharpDX.Vector3((float)target_camera.ModelCenter.X, (float)target_camera.ModelCenter.Y, (float)target_camera.ModelCenter.Z);
            // The matrix is built as rotation then translation and then transposed, the same
            // order used in Interpolate.
            var _translation = SharpDX.Matrix.Translation(target_camera.BaseModelTranslation.X, target_camera.BaseModelTranslation.Y, target_camera.BaseModelTranslation.Z);
            // Any scale found by Decompose in FromEve was dropped, so the rebuilt matrix carries
            // only rotation and translation. Transposing undoes the transpose that FromEve
            // applied.
            var _rotation = SharpDX.Matrix.RotationQuaternion(target_camera.BaseModelRotation) * _translation;
            _rotation.Transpose();
            target_position.ModelRotation = _rotation;

            return new CameraProperties0301(target_position);
        }

        /// <summary>
        /// Linearly interpolates between two cameras; the model rotation is interpolated with Slerp.
        /// </summary>
        public static CameraProperties0301 Interpolate(CameraProperties0301 start, CameraProperties0301 end, float ratio)
        {
            InternalCamera cam1 = InternalCamera.FromEve(start);
            InternalCamera cam2 = InternalCamera.FromEve(end);

            // For positions, the model center and translation, ratio 0 reproduces start and ratio
            // 1 reproduces end; Position (0,0,0) to (10,0,0) at ratio 0.3 gives (3,0,0).
            InternalCamera target_camera = InterpolateCamera(cam1, cam2, ratio);
            CameraProperties target_position;
            target_position = new CameraProperties();
            target_position.Position = new SharpDX.Vector3((float)target_camera.Position.X, (float)target_camera.Position.Y, (float)target_camera.Position.Z);
            target_position.Up = new SharpDX.Vector3((float)target_camera.UpDirection.X, (float)target_camera.UpDirection.Y, (float)target_camera.UpDirection.Z);
            target_position.Right = new SharpDX.Vector3((float)target_camera.RightDirection.X, (float)target_camera.RightDirection.Y, (float)target_camera.RightDirection.Z);
            target_position.Front = new SharpDX.Vector3((float)target_camera.ViewDirection.X, (float)target_camera.ViewDirection.Y, (float)target_camera.ViewDirection.Z);
            target_position.ProjectionFactor = (float)target_camera.ProjectionFactor;
            target_position.ModelCenter = new SharpDX.Vector3((float)target_camera.ModelCenter.X, (float)target_camera.ModelCenter.Y, (float)target_camera.ModelCenter.Z);
            var _translation = SharpDX.Matrix.Translation(target_camera.BaseModelTranslation.X, target_camera.BaseModelTranslation.Y, target_camera.BaseModelTranslation.Z);
            var _rotation = SharpDX.Matrix.RotationQuaternion(target_camera.BaseModelRotation) * _translation;
            _rotation.Transpose();
            target_position.ModelRotation = _rotation;

            return new CameraProperties0301(target_position);
        }

        /// <summary>
        /// Working copy of a camera with the model transformation split into rotation and
        /// translation, so each part can be blended on its own.
        /// </summary>
        private class InternalCamera
        {
            public SharpDX.Vector3 Position;
            public SharpDX.Vector3 ModelCenter;
            public double ProjectionFactor;
            public SharpDX.Vector3 UpDirection;
            public SharpDX.Vector3 ViewDirection;
            public SharpDX.Vector3 RightDirection;
            public SharpDX.Vector3 BaseModelTranslation;
            public SharpDX.Quaternion BaseModelRotation;

            public static InternalCamera FromEve(CameraProperties0301 camProps)
            {
                InternalCamera camera = new InternalCamera();

                camera.Position = new SharpDX.Vector3(camProps.Position.X, camProps.Position.Y, camProps.Position.Z);
                camera.UpDirection = new SharpDX.Vector3(camProps.Up.X, camProps.Up.Y, camProps.Up.Z);
                camera.RightDirection = new SharpDX.Vector3(camProps.Right.X, camProps.Right.Y, camProps.Right.Z);
                camera.ViewDirection = new SharpDX.Vector3(camProps.Front.X, camProps.Front.Y, camProps.Front.Z);
                camera.ProjectionFactor = camProps.ProjectionFactor;
                // ModelCenter is reset to the origin, so blending cameras read through FromEve
                // keeps it at the origin.
                camera.ModelCenter = new SharpDX.Vector3(0.0f, 0.0f, 0.0f);

                var matrix = camProps.ModelTransformation;
                // The stored matrix is transposed before decomposing, and the rebuild in both
                // interpolations transposes again, so the layout survives the round trip.
                matrix.Transpose();
                Vector3 translation;
                Quaternion rotation;
                Vector3 scale;
                // If the matrix cannot be decomposed, the camera is returned with its view vectors
                // set but with BaseModelRotation and BaseModelTranslation left at their zero
                // defaults.
                if (!matrix.Decompose(out scale, out rotation, out translation))
                    return camera;
                camera.BaseModelRotation = new Quaternion(rotation.X, rotation.Y, rotation.Z, rotation.W);
                camera.BaseModelRotation.Normalize();
                camera.BaseModelTranslation = new Vector3(translation.X, translation.Y, translation.Z);
                return camera;
            }

            public override bool Equals(object obj)
            {
                // The type check also rejects null before the cast.
                if (!(obj is InternalCamera))
                    return false;

                InternalCamera value = obj as InternalCamera;
                // Float comparison is exact, so cameras that differ only by rounding count as
                // different.
                return (this.Position == value.Position) &&
                    (this.ModelCenter == value.ModelCenter) &&
                    (this.ProjectionFactor == value.ProjectionFactor) &&
                    (this.RightDirection == value.RightDirection) &&
                    (this.UpDirection == value.UpDirection) &&
                    (this.ViewDirection == value.ViewDirection) &&
                    (this.BaseModelRotation == value.BaseModelRotation) &&
                    (this.BaseModelTranslation == value.BaseModelTranslation);
            }
        }

        /// <summary>
        /// Blends along the segment from cam1 (ratio 0) to cam2 (ratio 1); cam0 and cam3 only shape
        /// the curve.
        /// </summary>
        private static InternalCamera InterpolateCameraCRS(InternalCamera cam0, InternalCamera cam1, InternalCamera cam2, InternalCamera cam3, float ratio)
        {
            InternalCamera result = new InternalCamera();

            SharpDX.Vector3 pos = InterpolatePositionCRS(cam0.Position, cam1.Position, cam2.Position, cam3.Position, ratio);
            SharpDX.Vector3 pos_future = InterpolatePositionCRS(cam0.Position, cam1.Position, cam2.Position, cam3.Position, ratio + 0.01f);
            SharpDX.Vector3 incremental = pos_future - pos;
            incremental.Normalize();

            SharpDX.Vector3 right = SharpDX.Vector3.Cross(incremental, cam1.UpDirection);
            right.Normalize();

            SharpDX.Vector3 up = SharpDX.Vector3.Cross(right, incremental);
            up.Normalize();

            result.Position = pos;
            // Direction vectors use the same component-wise curve as positions, and the results
            // are not normalized here.
            result.RightDirection = InterpolateVectorCRS(cam0.RightDirection, cam1.RightDirection, cam2.RightDirection, cam3.RightDirection, ratio);
            result.UpDirection = InterpolateVectorCRS(cam0.UpDirection, cam1.UpDirection, cam2.UpDirection, cam3.UpDirection, ratio);
            result.ViewDirection = InterpolateVectorCRS(cam0.ViewDirection, cam1.ViewDirection, cam2.ViewDirection, cam3.ViewDirection, ratio);
            result.ModelCenter = InterpolatePositionCRS(cam0.ModelCenter, cam1.ModelCenter, cam2.ModelCenter, cam3.ModelCenter, ratio);
            result.BaseModelTranslation = InterpolateVectorCRS(cam0.BaseModelTranslation, cam1.BaseModelTranslation, cam2.BaseModelTranslation, cam3.BaseModelTranslation, ratio);
            // The rotation is handed to QuaternionHelper.Squad together with all four keyframe
            // rotations.
            result.BaseModelRotation = InterpolateRotationSQ(cam0.BaseModelRotation, cam1.BaseModelRotation, cam2.BaseModelRotation, cam3.BaseModelRotation, ratio);

            // ProjectionFactor is blended linearly between cam1 and cam2 only. For example, 2 and
            // 4 at ratio 0.25 give 2.5.
            result.ProjectionFactor = cam1.ProjectionFactor * (1.0 - ratio) + cam2.ProjectionFactor * (ratio);

            return result;
        }

        private static Quaternion InterpolateRotationSQ(Quaternion q0, Quaternion q1, Quaternion q2, Quaternion q3, float ratio)
        {
            return QuaternionHelper.Squad(q0, q1, q2, q3, ratio);
        }

        private static bool IsValid(this Quaternion quaternion)
        {
            // Only NaN components count as invalid, so a zero quaternion passes.
            if (float.IsNaN(quaternion.W) || float.IsNaN(quaternion.X) || float.IsNaN(quaternion.Y) || float.IsNaN(quaternion.Z))
                return false;
            return true;
        }

        /// <summary>
        /// In the two-camera blend used by Interpolate, points move linearly, direction vectors
        /// swing along an arc through InterpolateOrbital, and the rotation uses Slerp.
        /// </summary>
        private static InternalCamera InterpolateCamera(InternalCamera cam1, InternalCamera cam2, float ratio)
        {
            InternalCamera result = new InternalCamera();

            result.Position = InterpolatePoint(cam1.Position, cam2.Position, ratio);
            result.RightDirection = InterpolateOrbital(cam1.RightDirection, cam2.RightDirection, ratio);
            result.UpDirection = InterpolateOrbital(cam1.UpDirection, cam2.UpDirection, ratio);
            result.ViewDirection = InterpolateOrbital(cam1.ViewDirection, cam2.ViewDirection, ratio);

            result.ModelCenter = InterpolatePoint(cam1.ModelCenter, cam2.ModelCenter, ratio);
            result.BaseModelTranslation = InterpolatePoint(cam1.BaseModelTranslation, cam2.BaseModelTranslation, ratio);
            // If either rotation has a NaN component, Slerp is skipped and BaseModelRotation stays
            // at its zero default.
            if (cam2.BaseModelRotation.IsValid() && cam1.BaseModelRotation.IsValid())
            {
                result.BaseModelRotation = Quaternion.Slerp(cam1.BaseModelRotation, cam2.BaseModelRotation, ratio);
            }

            result.ProjectionFactor = cam1.ProjectionFactor * (1.0 - ratio) + cam2.ProjectionFactor * (ratio);

            return result;
        }

        /// <summary>
        /// Takes the ratio as a double and narrows it to float; otherwise it computes the same
        /// curve as InterpolatePositionCRS.
        /// </summary>
        private static Vector3 InterpolateVectorCRS(SharpDX.Vector3 vector0, SharpDX.Vector3 vector1, SharpDX.Vector3 vector2, SharpDX.Vector3 vector3, double ratio)
        {
            float t = (float)(ratio);
            float t2 = (float)(Math.Pow(ratio, 2.0));
            float t3 = (float)(Math.Pow(ratio, 3.0));

            Vector3 v0 = new Vector3((float)vector0.X, (float)vector0.Y, (float)vector0.Z);
            Vector3 v1 = new Vector3((float)vector1.X, (float)vector1.Y, (float)vector1.Z);
            Vector3 v2 = new Vector3((float)vector2.X, (float)vector2.Y, (float)vector2.Z);
            Vector3 v3 = new Vector3((float)vector3.X, (float)vector3.Y, (float)vector3.Z);

            // Uses the Catmull-Rom polynomial. At t = 0 it returns v1, and at t = 1 the terms sum
            // to 2*v2, so it returns v2 and the curve passes through the inner keyframes.
            Vector3 tmp = 0.5f * (2.0f * v1 + (-v0 + v2) * t + (2.0f * v0 - 5.0f * v1 + 4.0f * v2 - v3) * t2 + (-v0 + 3.0f * v1 - 3.0f * v2 + v3) * t3);

            return new Vector3(tmp.X, tmp.Y, tmp.Z);
        }

        private static Vector3 InterpolatePositionCRS(SharpDX.Vector3 point0, SharpDX.Vector3 point1, SharpDX.Vector3 point2, SharpDX.Vector3 point3, float ratio)
        {
            float t = (float)(ratio);
            float t2 = (float)(Math.Pow(ratio, 2.0));
            float t3 = (float)(Math.Pow(ratio, 3.0));

            Vector3 p0 = new Vector3((float)point0.X, (float)point0.Y, (float)point0.Z);
            Vector3 p1 = new Vector3((float)point1.X, (float)point1.Y, (float)point1.Z);
            Vector3 p2 = new Vector3((float)point2.X, (float)point2.Y, (float)point2.Z);
            Vector3 p3 = new Vector3((float)point3.X, (float)point3.Y, (float)point3.Z);

            // Worked example on one axis: 0, 0, 10, 10 at t = 0.5 gives 0.5*(0 + 5 + 7.5 - 2.5) =
            // 5, the midpoint between the inner points.
            Vector3 tmp = 0.5f * (2.0f * p1 + (-p0 + p2) * t + (2.0f * p0 - 5.0f * p1 + 4.0f * p2 - p3) * t2 + (-p0 + 3.0f * p1 - 3.0f * p2 + p3) * t3);

            return new Vector3(tmp.X, tmp.Y, tmp.Z);
        }

        private static Vector3 InterpolatePoint(SharpDX.Vector3 point1, SharpDX.Vector3 point2, float ratio)
        {
            // The linear blend is not clamped, so ratios outside 0 to 1 extrapolate.
            Vector3 delta = point2 - point1;
            Vector3 result = point1 + delta * ratio;

            return result;
        }

        private static Vector3 InterpolateVector(Vector3 v1, Vector3 v2, float ratio)
        {
            Vector3 delta = v2 - v1;
            Vector3 result = v1 + delta * ratio;

            return result;
        }
        /// <summary>
        /// Moves from vector1 toward vector2 along an arc rather than a straight line, blending the
        /// direction by angle and the length linearly.
        /// </summary>
        private static Vector3 InterpolateOrbital(Vector3 vector1, Vector3 vector2, float ratio)
        {
            //if both vectors are the same, return this vector
            if (vector1 == vector2)
            {
                return vector1;
            }

            //if one vector is a null vector, use the non-oriented version of the vector interpolation
            if (vector1.Length() == 0.0f || vector2.Length() == 0.0f)
            {
                return vector1 + (vector2 - vector1) * ratio;
            }

            //make two normalized vectors
            Vector3 normVector1 = new Vector3(vector1.X, vector1.Y, vector1.Z);
            normVector1.Normalize();
            Vector3 normVector2 = new Vector3(vector2.X, vector2.Y, vector2.Z);
            normVector2.Normalize();

            //Calculate the angle between both vectors
            float alpha = VectorEx.Angle(normVector1, normVector2);

            //scale the angle with the desired ratio, so that the angle increases gradually
            alpha *= ratio;

            //make an orbital vector that has the angle alpha between normVector1 and normVector2
            Vector3 outVec = normVector1;

            //get the rotation axis from the cross product of both normalized vectors
            if (Math.Abs(alpha) > 0.001f)
            {
                // The cross product is perpendicular to both directions, so rotating normVector1
                // about it turns it toward normVector2. Angles of 0.001 or less skip the rotation
                // and keep vector1's direction.
                Vector3 rotationAxis = Vector3.Cross(normVector1, normVector2);
                rotationAxis.Normalize();

                //rotate vector1 around the rotation axis by angle alpha
                outVec = QuaternionEx.TransformVector(Quaternion.RotationAxis(rotationAxis, alpha), normVector1);
                outVec.Normalize();
            }

            //get the radius of the resulting circle on the Sphere, linear interpolated
            float radius = vector1.Length() + (vector2.Length() - vector1.Length()) * ratio;

            //apply the radius to the sphere normalized vector, which was made before
            outVec *= radius;

            // Example: vector1 (2,0,0) and vector2 (0,4,0) at ratio 0.5 halve the quarter-turn
            // angle to give the direction (0.707,0.707,0). The radius is 2 + (4-2)*0.5 = 3, so the
            // result is about (2.12,2.12,0).
            return outVec;
        }
    }
}
