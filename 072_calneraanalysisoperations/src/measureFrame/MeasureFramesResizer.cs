namespace calnera.analysisoperations.measureFrame
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using objectstore.geometry;
    using Point = objectstore.geometry.Point2D;

    internal class MeasureFramesResizer
    {
        public Bounds2D Execute(Bounds2D geometryBounds, Rectangle imageBounds, bool maximizeFrames, bool centerFrames)
        {
            //no further transformation necessary
            if (!maximizeFrames && !centerFrames)
            {
                return geometryBounds;
            }

            var result = geometryBounds;

            // Maximizing wins when both flags are set; centring is skipped because maximizing
            // already puts the frame at the image centre.
            if (maximizeFrames)
                result = MaximizeGeometry(result, imageBounds);
            else if (centerFrames)
                result = CenterGeometry(result, imageBounds);
            return result;
        }

        public Polygon Execute(Polygon polygon, Rectangle imageBounds, bool maximizeFrames, bool centerFrames)
        {
            //no further transformation necessary
            if (!maximizeFrames && !centerFrames)
            {
                return polygon;
            }

            // Copied before transforming so the caller's polygon is not changed; the unchanged
            // path returns the input itself, not a copy.
            var contour = polygon.DeepCopy();
            if (maximizeFrames)
                return MaximizeGeometry(contour, imageBounds);
            return CenterGeometry(contour, imageBounds);
        }

        /// <summary>
        /// Maximizes the visible of the geometryBounds (at least partially overlapped with the image area), based on the corresponding image area
        /// </summary>
        /// <param name="geometryBounds">The bounds of the geometry to be maximized</param>
        /// <param name="imageBounds">The frame of the image that the geometryBounds need to maximize</param>
        private Bounds2D MaximizeGeometry(Bounds2D geometryBounds, Rectangle imageBounds)
        {
            var frameCenterX = imageBounds.X + (imageBounds.Width / 2.0);
            var frameCenterY = imageBounds.Y + (imageBounds.Height / 2.0);

            // A square image counts as wide, so the frame then takes the full image height and its
            // width is scaled.
            var isImageWider = imageBounds.Width >= imageBounds.Height;

            var scale = ComputeScaleFactor(geometryBounds, imageBounds);
            if (isImageWider)
            {
                // Only this axis is scaled; the other comes straight from the image, so the result
                // fills the image height however tall the geometry was.
                var maximizedHalfWidth = scale * (geometryBounds.X2 - geometryBounds.X1) / 2.0;

                var maximizedFrame = new Bounds2D
                {
                    X1 = (int)Math.Floor(frameCenterX - maximizedHalfWidth),
                    X2 = (int)Math.Ceiling(frameCenterX + maximizedHalfWidth) - 1,
                    Y1 = imageBounds.Y,
                    Y2 = imageBounds.Y + imageBounds.Height - 1
                };

                return maximizedFrame;
            }
            var maximizedHalfHeight= scale * (geometryBounds.Y2 - geometryBounds.Y1) / 2.0;
            var maximizedFrameHeight = new Bounds2D
            {
                X1 = imageBounds.X, 
                X2 = imageBounds.X + imageBounds.Width - 1,
                Y1 = (int)Math.Floor(frameCenterY - maximizedHalfHeight),
                Y2 = (int)Math.Ceiling(frameCenterY + maximizedHalfHeight) - 1
            };

            return maximizedFrameHeight;
        }

        private Polygon MaximizeGeometry(Polygon polygon, Rectangle imageBounds)
        {
            // Value is read without a check, so a polygon whose bounds are empty fails here.
            var polyBounds = polygon.GetBounds().Value;
            var (dx, dy) = FrameElementHelper.ComputeCenterDistanceVector(polyBounds, imageBounds);
            var scale = ComputeScaleFactor(polyBounds, imageBounds);

            var prevCenterX = polyBounds.X1 + (polyBounds.X2 - polyBounds.X1) / 2.0;
            var prevCenterY = polyBounds.Y1 + (polyBounds.Y2 - polyBounds.Y1) / 2.0;
            var newPoly = new Polygon()
            {
                Contour = new List<Point>()
            };

            //move the geometry first, and then maximize relative to the new center
            // the formula is thus: x = canvasCenterX + scale * (x - geomCenterX)
            foreach (var p in polygon.Contour)
            {
                // make sure that the results are rounded 
                var newX = (p.X - prevCenterX) * scale - 0.5;
                var newY = (p.Y - prevCenterY) * scale - 0.5;
                // Centre plus offset equals the image centre, so each point becomes image centre
                // plus the scaled distance from the old centre.
                newPoly.Contour.Add(new Point((int)Math.Round(prevCenterX + dx + newX), (int)Math.Round(prevCenterY + dy + newY)));
            }

            return newPoly;
        }

        /// <summary>
        /// Centers the geometryBounds (given in absolute coordinates) within the frameBounds (given in absolute coordinates).
        /// </summary>
        private Bounds2D CenterGeometry(Bounds2D geometryBounds, Rectangle imageBounds)
        {
            var (dx, dy) = FrameElementHelper.ComputeCenterDistanceVector(geometryBounds, imageBounds);
            var movedGeom = new Bounds2D
            {
                X1 = geometryBounds.X1 + (int)dx, X2 = geometryBounds.X2 + (int)dx,
                Y1 = geometryBounds.Y1 + (int)dy, Y2 = geometryBounds.Y2 + (int)dy
            };
            return movedGeom;
        }

        private Polygon CenterGeometry(Polygon polygon, Rectangle imageBounds)
        {
            var newPoly = polygon.DeepCopy();
            var polyBounds = newPoly.GetBounds().Value;
            var (dx, dy) = FrameElementHelper.ComputeCenterDistanceVector(polyBounds, imageBounds);

            return Polygon.WithOffset(newPoly, (int) dx, (int) dy);
        }

        private static double ComputeScaleFactor(Bounds2D geometryBounds, Rectangle imageBounds)
        {
            // A size of 1 would make the SizeX - 1 or SizeY - 1 divisor below zero, so it is
            // rejected first.
            if (geometryBounds.SizeX == 1 || geometryBounds.SizeY == 1)
                throw new InvalidOperationException($"Cannot compute scale factor for geometry bounds of size {geometryBounds.SizeX}x{geometryBounds.SizeY}");

            if (imageBounds.Height == 1 || imageBounds.Width == 1)
                throw new InvalidOperationException($"Cannot compute scale factor for image bounds of size {imageBounds.Width}x{imageBounds.Height}");

            // can't compute aspect because they are calculated diferently
            var imageWidthScale = 1.0 * (imageBounds.Height - 1) / (geometryBounds.SizeY - 1);
            var allAspectsWidthScale = 1.0 * (imageBounds.Width - 1) / (geometryBounds.SizeX - 1);

            //use the minium aspect accross both sides because the aspect needs to be kept 
            return Math.Min(allAspectsWidthScale, imageWidthScale);
        }
    }
}
