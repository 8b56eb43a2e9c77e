/*
 * Computes the physical distance between two trace nodes by scaling each axis difference by the
 * pixel size.
 */
using System;

namespace calnera.ipl
{
    internal static class TraceModelHelper
    {
        public static double Distance(TraceModel.Node n1, TraceModel.Node n2, PixelSize pixelSize)
        {
            var x = (n2.Position.X - n1.Position.X) * pixelSize.X;
            var y = (n2.Position.Y - n1.Position.Y) * pixelSize.Y;
            var z = (n2.Position.Z - n1.Position.Z) * pixelSize.Z;
            var dist2 = x * x + y * y + z * z;
            // Any squared distance that is not positive, such as two identical positions or a NaN,
            // yields 0 without calling Sqrt.
            if (!(dist2 > 0))
                return 0;
            return Math.Sqrt(dist2);
        }
    }
}
