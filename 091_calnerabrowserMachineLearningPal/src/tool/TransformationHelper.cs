/*
 * Converts between stack and view coordinates using an integer scope offset, a view offset and
 * separate x and y zoom factors. It works on points, point lists, polygons with holes, bounds and
 * rectangles. The list, bounds and polygon methods all go through the single-point methods, so
 * every result is truncated to whole pixels. The fields are public and read at call time, so
 * changing them affects later calls on any holder of this instance.
 */
using calnera.objectstore.geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace calnera.browser.MachineLearningPalette.tool
{
    public class TransformationHelper
    {
        public Point ScopeOffset = new Point(0, 0);
        public Point ViewOffset = new Point(0, 0);
        /// <summary>
        /// Gives the number of view pixels per stack pixel; a value above 1 means zoomed in.
        /// </summary>
        public double ZoomX = 1.0;
        public double ZoomY = 1.0;

        public ICollection<Point2D> TransformPointsToView(IEnumerable<Point2D> points)
        {
            // Null input gives null here, while TransformPointsToStack returns an empty list for
            // null.
            if (points == null)
                return null;
            var result = new List<Point2D>(points.Count());
            foreach (var pt in points)
            {
                result.Add(TransformPointToView(pt));
            }
            return result;
        }

        public ICollection<Point> TransformPointsToView(IEnumerable<Point> points)
        {
            if (points == null)
                return null;
            var result = new List<Point>(points.Count());
            foreach (var pt in points)
            {
                result.Add(TransformPointToView(pt));
            }
            return result;
        }

        public ICollection<Point2D> TransformPointsToStack(IEnumerable<Point2D> points)
        {
            var result = new List<Point2D>(0);
            if (points == null)
                return result;
            var temp = new List<Point2D>(points.Count());
            foreach (var pt in points)
            {
                temp.Add(TransformPointToStack(pt));
            }
            return temp;
        }

        public Point TransformPointToView(Point p)
        {
            return TransformPointToView(p, false);
        }

        /// <summary>
        /// view = (stack − ScopeOffset [+ 0.5 when pixel-centred]) × zoom − ViewOffset, truncated
        /// toward zero. With ScopeOffset.X 100, ViewOffset.X 10 and ZoomX 2, stack x 105 maps to 0,
        /// or to 1 when pixel-centred.
        /// </summary>
        public Point TransformPointToView(Point p, bool pixelCentered)
        {
            // Convert a stack point to a view point
            var x = (int)(((double)p.X - ScopeOffset.X + (pixelCentered ? 0.5 : 0)) * ZoomX) - ViewOffset.X;
            var y = (int)(((double)p.Y - ScopeOffset.Y + (pixelCentered ? 0.5 : 0)) * ZoomY) - ViewOffset.Y;
            return new Point(x, y);
        }

        public Point2D TransformPointToStack(Point p)
        {
            // A zero or NaN zoom returns (0,0) instead of dividing.
            if (ZoomX == 0 || ZoomY == 0 || double.IsNaN(ZoomX) || double.IsNaN(ZoomY))
                return new Point(0, 0);

            // Convert a view point to a stack point       
            var x = (int)(((double)p.X + ViewOffset.X) / ZoomX) + ScopeOffset.X;
            var y = (int)(((double)p.Y + ViewOffset.Y) / ZoomY) + ScopeOffset.Y;
            return new Point(x, y);
        }

        public Polygon TransformPolygonToView(Polygon polygon)
        {
            return TransformPolygon(polygon, false);
        }

        public Polygon TransformPolygonToStack(Polygon polygon)
        {
            return TransformPolygon(polygon, true);
        }

        /// <summary>
        /// Only the two corners (X1,Y1) and (X2,Y2) are mapped, so the result is again an
        /// axis-aligned box.
        /// </summary>
        public Bounds2D TransformBoundsToStack(Bounds2D regionBounds)
        {
            List<Point2D> boundsPointList = new List<Point2D> { new Point(regionBounds.X1, regionBounds.Y1), new Point(regionBounds.X2, regionBounds.Y2) };
            var transPointList = TransformPointsToStack(boundsPointList).ToList();
            return new Bounds2D(transPointList[0].X, transPointList[0].Y, transPointList[1].X, transPointList[1].Y);
        }
        public Bounds2D TransformBoundsToView(Bounds2D regionBounds)
        {
            List<Point2D> boundsPointList = new List<Point2D> { new Point(regionBounds.X1, regionBounds.Y1), new Point(regionBounds.X2, regionBounds.Y2) };
            var transPointList = TransformPointsToView(boundsPointList).ToList();
            return new Bounds2D(transPointList[0].X, transPointList[0].Y, transPointList[1].X, transPointList[1].Y);
        }

        /// <summary>
        /// The top-left and bottom-right corners are mapped and the rectangle is rebuilt from them,
        /// so width and height scale with the zoom.
        /// </summary>
        public Rectangle TransformRectangleToView(Rectangle rect)
        {
            var bp = new List<Point2D> { new Point(rect.Left, rect.Top), new Point(rect.Right, rect.Bottom) };
            var tbp = TransformPointsToView(bp).ToList();
            return Rectangle.FromLTRB(tbp[0].X, tbp[0].Y, tbp[1].X, tbp[1].Y);
        }

        /// <summary>
        /// The contour and every hole are transformed in the same direction. A null polygon yields
        /// null, and null holes stay null.
        /// </summary>
        private Polygon TransformPolygon(Polygon polygon, bool toStack)
        {
            if (polygon == null)
                return null;
            var result = new Polygon();
            result.Contour = (toStack ? TransformPointsToStack(polygon.Contour) : TransformPointsToView(polygon.Contour)).ToList();
            if (polygon.Holes != null)
            {
                result.Holes = new List<List<Point2D>>(polygon.Holes.Count);
                foreach (var hole in polygon.Holes)
                {
                    result.Holes.Add((toStack ? TransformPointsToStack(hole) : TransformPointsToView(hole)).ToList());
                }
            }
            return result;
        }

        public Point AlignPoint(Point p)
        {
            // In order to align a point to the center of a pixel, we must
            // convert it to stack coordinates and align that to stack
            // coordinates. Then, transform that back into view coordinates.
            if ((ZoomX <= 1) && (ZoomY <= 1))
                return p;
            // ScopeOffset is left out because it is a whole number of stack pixels and would
            // cancel on the way back.
            double x = (((double)p.X + ViewOffset.X) / ZoomX);
            x = Math.Floor(x);
            double y = (((double)p.Y + ViewOffset.Y) / ZoomY);
            y = Math.Floor(y);
            // Only axes zoomed above 1 snap to the pixel centre. With ZoomX 4 and no offset, x 13
            // gives floor(3.25) = 3, then 3.5 × 4 = 14.
            if (ZoomX > 1)
                x += 0.5;
            if (ZoomY > 1)
                y += 0.5;
            return new Point
            {
                X = (int)Math.Round(x * ZoomX - ViewOffset.X),
                Y = (int)Math.Round(y * ZoomY - ViewOffset.Y)
            };
        }
    }
}
