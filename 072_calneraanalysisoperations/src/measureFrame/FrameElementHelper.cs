namespace calnera.analysisoperations.measureFrame
{
    using System.Drawing;
    using objectstore.geometry;

    /// <summary>
    /// Shared by the resizer's centring and maximizing paths, so both compute the same centre for a
    /// given geometry and image.
    /// </summary>
    internal static class FrameElementHelper
    {
        /// <summary>
        /// Computes the displacement vector that, when applied to the geometry, matches the geometry's center to the frame's center.
        /// The vector has the form (x,y), where x is the horizontal displacement and y is the vertical displacement.
        /// </summary>
        internal static (double X, double Y) ComputeCenterDistanceVector(Bounds2D geometryBounds, Rectangle imageBounds)
        {
            // the coordinate of the center of the geometry
            var geomCenterX = geometryBounds.X1 + (geometryBounds.X2 - geometryBounds.X1) / 2.0;
            // Computed in double, so a span with an odd length keeps its half; X1 = 0 and X2 = 9
            // give a centre of 4.5.
            var geomCenterY = geometryBounds.Y1 + (geometryBounds.Y2 - geometryBounds.Y1) / 2.0;

            // the coordinate of the center of the image
            var frameCenterX = imageBounds.X + (imageBounds.Width / 2.0);
            // Image centre X + Width / 2.0 with no -1, while the geometry centre uses X2 - X1, so
            // a 10-wide image at 0 centres at 5.0 against 4.5 for a geometry spanning 0 to 9.
            var frameCenterY = imageBounds.Y + (imageBounds.Height / 2.0);

            // the displacement vector to be applied to the geometry, so its center coincides with the center of the frame
            var dx = frameCenterX - geomCenterX;
            var dy = frameCenterY - geomCenterY;
            // Returned as doubles; each caller decides how to turn the fractions into pixels.
            return (dx, dy);
        }
    }
}
