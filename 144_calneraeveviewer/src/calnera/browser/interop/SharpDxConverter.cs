/*
 * Copies vector, color and matrix values component by component between this namespace's interop
 * types and their SharpDX counterparts so values can pass between the two APIs. Each method builds
 * a new value and keeps the components in their original order, with no transpose or rescaling.
 */
namespace calnera.browser.interop
{
    public static class SharpDxConverter
    {
        /// <summary>
        /// Declared with this, so it can also be called as v.fromInteropVector3(); the other
        /// methods are plain static calls.
        /// </summary>
        public static SharpDX.Vector3 fromInteropVector3(this Vector3 v)
        {
            return new SharpDX.Vector3(v.X, v.Y, v.Z);
        }

        public static SharpDX.Color3 fromInteropColor3(Color3 c)
        {
            return new SharpDX.Color3(c.R, c.G, c.B);
        }

        public static Vector3 fromSharpDxVector3(SharpDX.Vector3 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        public static SharpDX.Vector4 fromInteropVector4(calnera.browser.interop.Vector4 v)
        {
            return new SharpDX.Vector4(v.X, v.Y, v.Z, v.W);
        }

        public static calnera.browser.interop.Vector4 fromSharpDxVector4(SharpDX.Vector4 v)
        {
            return new calnera.browser.interop.Vector4(v.X, v.Y, v.Z, v.W);
        }

        public static SharpDX.Matrix fromInteropMatrix(Matrix m)
        {
            // Elements are copied row by row, M11 to M44, each cast to float; any wider source
            // component loses precision here.
            return new SharpDX.Matrix((float)m.M11, (float)m.M12, (float)m.M13, (float)m.M14,
                                      (float)m.M21, (float)m.M22, (float)m.M23, (float)m.M24,
                                      (float)m.M31, (float)m.M32, (float)m.M33, (float)m.M34,
                                      (float)m.M41, (float)m.M42, (float)m.M43, (float)m.M44);
        }

        public static Matrix fromSharpDxMatrix(SharpDX.Matrix m)
        {
            return new Matrix((float)m.M11, (float)m.M12, (float)m.M13, (float)m.M14,
                              (float)m.M21, (float)m.M22, (float)m.M23, (float)m.M24,
                              (float)m.M31, (float)m.M32, (float)m.M33, (float)m.M34,
                              (float)m.M41, (float)m.M42, (float)m.M43, (float)m.M44);
        }
    }
}
