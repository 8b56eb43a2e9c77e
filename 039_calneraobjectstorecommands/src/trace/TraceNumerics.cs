/*
 * Geometric helpers for trace points: distances, point-to-segment projection and the cosine
 * between two segments. All except CalculateDistance scale Y and Z by their pixel size relative to
 * X, so their results are in X-pixel units.
 */
using System;
using System.Linq;

using calnera.ImageAbstraction;

namespace calnera.objectstore.commands.trace
{
    public class TraceNumerics
    {
        /// <summary>
        /// Plain Euclidean distance in raw coordinates, with no pixel-size scaling.
        /// </summary>
        public static double CalculateDistance(TracePoint p1, TracePoint p2)
        {
            double x = (p1.X - p2.X);
            double y = (p1.Y - p2.Y);
            double z = (p1.Z - p2.Z);

            return Math.Sqrt(x * x + y * y + z * z);
        }

        /// <summary>
        /// Z is ignored. Example: p1 (0,0), p2 (3,2) and pixel size X=1, Y=2 give dx=3, dy=4 and a
        /// distance of 5. With radii 1 and 1.5 and considerRadii set, the result is 2.5, and it
        /// never drops below 0.
        /// </summary>
        public static double Distance2D(PixelSize pixelSize, TracePoint p1, TracePoint p2, bool considerRadii)
        {
            double pixelSizeX = 1.0;
            double pixelSizeY = pixelSize.Y / pixelSize.X;

            double dx = (p2.X - p1.X) * pixelSizeX;
            double dy = (p2.Y - p1.Y) * pixelSizeY;

            double distance = Math.Sqrt(dx * dx + dy * dy);

            if (considerRadii)
            {
                distance = Math.Max(0, distance - p1.Radius - p2.Radius);
            }

            return distance;
        }


        public static void DistanceToLine(
            PixelSize pixelSize,
            TracePoint p1, TracePoint p2,
            TracePoint target,
            out double distance, out double t, out TracePoint projection)
        {
            double pixelSizeX = 1.0;
            double pixelSizeY = pixelSize.Y / pixelSize.X;
            double pixelSizeZ = pixelSize.Z / pixelSize.X;
            double x11 = (p2.X - p1.X) * pixelSizeX;
            double y11 = (p2.Y - p1.Y) * pixelSizeY;
            double z11 = (p2.Z - p1.Z) * pixelSizeZ;

            double x21 = (target.X - p1.X) * pixelSizeX;
            double y21 = (target.Y - p1.Y) * pixelSizeY;
            double z21 = (target.Z - p1.Z) * pixelSizeZ;
            
            // t is where the target projects along p1→p2 in scaled space, clamped to the segment.
            // If p1 and p2 coincide, the division is 0/0 and t, distance and projection all become
            // NaN. Example with unit pixel size: p1 (0,0,0), p2 (10,0,0) and target (4,3,0) give
            // t=0.4, distance 3 and projection (4,0,0).
            t = (x11 * x21 + y11 * y21 + z11 * z21) / (x11 * x11 + y11 * y11 + z11 * z11);
            t = Math.Max(0, Math.Min(1, t));

            double dx = t * x11 - x21;
            double dy = t * y11 - y21;
            double dz = t * z11 - z21;

            distance = Math.Sqrt(dx * dx + dy * dy + dz * dz);

            // The projection, radius included, is interpolated in unscaled coordinates.
            projection = new TracePoint()
            {
                X = p1.X + t * (p2.X - p1.X),
                Y = p1.Y + t * (p2.Y - p1.Y),
                Z = p1.Z + t * (p2.Z - p1.Z),
                Radius = p1.Radius + t * (p2.Radius - p1.Radius)
            };
        }

        public static double DotProduct(PixelSize pixelSize, TracePoint p11, TracePoint p12, TracePoint p21, TracePoint p22)
        {
            double pixelSizeX = 1.0;
            double pixelSizeY = pixelSize.Y / pixelSize.X;
            double pixelSizeZ = pixelSize.Z / pixelSize.X;

            double x11 = (p12.X - p11.X) * pixelSizeX;
            double y11 = (p12.Y - p11.Y) * pixelSizeY;
            double z11 = (p12.Z - p11.Z) * pixelSizeZ;
            double l11 = Math.Sqrt(x11 * x11 + y11 * y11 + z11 * z11);

            double x21 = (p22.X - p21.X) * pixelSizeX;
            double y21 = (p22.Y - p21.Y) * pixelSizeY;
            double z21 = (p22.Z - p21.Z) * pixelSizeZ;
            double l21 = Math.Sqrt(x21 * x21 + y21 * y21 + z21 * z21);

            // Returns the cosine of the angle between the two segment directions, in [-1,1]; for
            // example, (1,0,0) and (1,1,0) give about 0.707. A zero-length segment makes the
            // denominator 0.
            return (x11 * x21 + y11 * y21 + z11 * z21) / (l11 * l21);
        }
    }
}
