/*
 * Maps coordinates between stack space and view space with view = (stack - Scope) * Zoom - View
 * per axis, and back with stack = (view + View) / Zoom + Scope. The TransformPoints and ToView
 * overloads apply the forward mapping to Point, PointF, PointD and Point2D values, rectangles,
 * lists, polygons and Bounds2D; the ToStack overloads apply the inverse. Rectangles and bounds are
 * mapped through their two opposite corners and rebuilt afterwards. Most integer results are
 * truncated toward zero by int casts. A zero zoom makes the inverse mappings return origin points
 * or empty collections instead of dividing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using calnera.objectstore.geometry;

namespace calnera.objectstore.figures
{
  // Interface for shapes that provide region masks
  public interface IRegionMaskProvider
  {
    /// <summary>
    /// Get a RegionMask representation of this shape
    /// </summary>
    /// <param name="transform">Transform from stack to view coordinates</param>
    /// <returns>RegionMask representing the shape</returns>
    regionmask.RegionMask GetRegionMask(Transform transform);
  }

  public class Transform
  {
    /// <summary>
    /// Scale from stack units to view pixels per axis; with these defaults and zero offsets, a new
    /// instance is an identity mapping.
    /// </summary>
    public double ZoomX = 1;
    public double ZoomY = 1;

    /// <summary>
    /// Stack-space origin, subtracted before scaling and added back last by the inverse.
    /// </summary>
    public int ScopeX;
    public int ScopeY;

    /// <summary>
    /// View-space offset, subtracted after scaling and added back first by the inverse before
    /// dividing by the zoom.
    /// </summary>
    public int ViewX;
    public int ViewY;

    public Point Scope
    {
      get { return new Point(ScopeX, ScopeY); }
      set
      {
        ScopeX = value.X;
        ScopeY = value.Y;
      }
    }

    public Point View
    {
      get { return new Point(ViewX, ViewY); }
      set
      {
        ViewX = value.X;
        ViewY = value.Y;
      }
    }

    /// <summary>
    /// Overwrites each element in place; Point is a struct, so the local copy is edited and stored
    /// back into the array.
    /// </summary>
    public void TransformPoints(Point[] points)
    {
      for (int i = 0; i < points.Length; i++)
      {
        Point p = points[i];
        // Example: ScopeX 100, ZoomX 2, ViewX 10 maps X 105 to (105 - 100) * 2 - 10 = 0; the int
        // cast truncates toward zero, so 0.9 and -0.9 both become 0.
        p.X = (int)((p.X - ScopeX) * ZoomX - ViewX);
        p.Y = (int)((p.Y - ScopeY) * ZoomY - ViewY);
        points[i] = p;
      }
    }

    public void TransformPoints(PointF[] points)
    {
      for (int i = 0; i < points.Length; i++)
      {
        PointF p = points[i];
        p.X = (float)((p.X - ScopeX) * ZoomX - ViewX);
        p.Y = (float)((p.Y - ScopeY) * ZoomY - ViewY);
        points[i] = p;
      }
    }

    public void TransformPoints(PointD[] points)
    {
      for (int i = 0; i < points.Length; i++)
      {
        PointD p = points[i];
        p.X = (p.X - ScopeX) * ZoomX - ViewX;
        p.Y = (p.Y - ScopeY) * ZoomY - ViewY;
        points[i] = p;
      }
    }

    /// <summary>
    /// Maps the top-left and the exclusive bottom-right corners, then FromLTRB rebuilds width and
    /// height from the mapped edges.
    /// </summary>
    public Rectangle TransformRectangle(Rectangle rectangle)
    {
      Point[] points = new Point[]{ new Point(rectangle.Left, rectangle.Top),
                                    new Point(rectangle.Right, rectangle.Bottom)
                                  };
      TransformPoints(points);
      return Rectangle.FromLTRB(points[0].X, points[0].Y, points[1].X, points[1].Y);
    }

    public RectangleF TransformRectangle(RectangleF rectangle)
    {
      PointF[] points = new PointF[]{ new PointF(rectangle.Left, rectangle.Top),
                                      new PointF(rectangle.Right, rectangle.Bottom)
                                    };
      TransformPoints(points);
      return RectangleF.FromLTRB(points[0].X, points[0].Y, points[1].X, points[1].Y);
    }


    /// <summary>
    /// Unlike TransformPoints, this leaves the input untouched and returns a new array of the same
    /// length.
    /// </summary>
    public Point[] ToView(params Point[] points)
    {
      Point[] result = new Point[points.Length];

      for (int i = 0; i < points.Length; i++)
      {
        result[i] = ToView(points[i], this, false);
      }

      return result;
    }

    /// <summary>
    /// When aligned, 0.5 stack units are added before scaling so the result lands in the middle of
    /// the stack pixel: at ZoomX 4 with zero offsets, X 2 becomes 10 instead of 8.
    /// </summary>
    public Point ToView(Point point, bool isAlignedToPixelCenter = false)
    {
      return ToView(point, this, isAlignedToPixelCenter);
    }

    public Point[] ToStack(params Point[] points)
    {
      Point[] result = new Point[points.Length];

      // With a zero zoom, this returns an empty array instead of one with points.Length elements.
      if (ZoomX == 0.0 || ZoomY == 0.0)
      {
        return new Point[] { };
      }

      for (int i = 0; i < points.Length; i++)
      {
        result[i] = ToStack(points[i], this);
      }

      return result;
    }

    /// <summary>
    /// Snaps a view point to the view position of its stack pixel's center, but only on axes zoomed
    /// beyond 1.
    /// </summary>
    public Point AlignToPixelCenter(Point point)
    {
      return AlignToPixelCenter(point, this);
    }

    public Point ToStack(Point point)
    {
      return ToStack(point, this);
    }

    private static Point ToView(Point point, Transform t, bool isAlignedToPixelCenter = false)
    {
      int x = (int)((point.X - t.ScopeX + (isAlignedToPixelCenter ? 0.5 : 0)) * t.ZoomX - t.ViewX);
      int y = (int)((point.Y - t.ScopeY + (isAlignedToPixelCenter ? 0.5 : 0)) * t.ZoomY - t.ViewY);
      return new Point(x, y);
    }

    private static Point ToStack(Point point, Transform t)
    {
      if (t.ZoomX == 0.0 || t.ZoomY == 0.0)
        return new Point(0, 0);

      // Truncation makes the inverse many-to-one: at ZoomX 3 with zero offsets, view X 3, 4 and 5
      // all map back to stack X 1.
      int x = (int)((point.X + t.ViewX) / t.ZoomX + t.ScopeX);
      int y = (int)((point.Y + t.ViewY) / t.ZoomY + t.ScopeY);
      return new Point(x, y);
    }

    public Rectangle ToStack(Rectangle rect)
    {
      Point[] points = new Point[]{ new Point(rect.Left, rect.Top),
                                    new Point(rect.Right, rect.Bottom)
                                  };

      points = this.ToStack(points);

      return Rectangle.FromLTRB(points[0].X, points[0].Y, points[1].X, points[1].Y);

    }

    private static Point AlignToPixelCenter(Point point, Transform t)
    {
      // With both zooms at or below 1, a stack pixel is no wider than a view pixel, so the point
      // comes back unchanged.
      if (t.ZoomX <= 1.0 && t.ZoomY <= 1.0)
      {
        return point;
      }

      // Stack cell index; leaving out the integer Scope does not change which cell is found.
      // Example: ZoomX 4, ViewX 0, X 9 gives floor(9 / 4) = 2, plus 0.5 is 2.5, times 4 is 10, the
      // center of the cell spanning 8 to 12.
      double x = Math.Floor((point.X + t.ViewX) / t.ZoomX);
      double y = Math.Floor((point.Y + t.ViewY) / t.ZoomY);

      if (t.ZoomX > 1.0)
      {
        x += 0.5;
      }

      if (t.ZoomY > 1.0)
      {
        y += 0.5;
      }

      // Math.Round rounds half-way values to the even integer by default.
      return new Point
      {
        X = (int)Math.Round(x * t.ZoomX - t.ViewX),
        Y = (int)Math.Round(y * t.ZoomY - t.ViewY)
      };
    }

    /// <summary>
    /// Maps into a new array; the RectangleF overload of ToView relies on it.
    /// </summary>
    private static PointF[] ToView(PointF[] points, Transform t)
    {
      PointF[] result = new PointF[points.Length];

      for (int i = 0; i < points.Length; i++)
      {
        PointF p = points[i];
        result[i] = ToView(p, t, false);
      }

      return result;
    }

    private static PointF ToView(PointF point, Transform t, bool isAlignedToPixelCenter = false)
    {
      // Although this returns a PointF, each coordinate passes through an int cast, so results are
      // whole numbers truncated toward zero.
      int x = (int)((point.X - t.ScopeX + (isAlignedToPixelCenter ? 0.5 : 0)) * t.ZoomX - t.ViewX);
      int y = (int)((point.Y - t.ScopeY + (isAlignedToPixelCenter ? 0.5 : 0)) * t.ZoomY - t.ViewY);
      return new PointF(x, y);
    }

    public Rectangle ToView(Rectangle rect)
    {
      Point[] points = new Point[] { new Point(rect.Left, rect.Top),
                                     new Point(rect.Right, rect.Bottom)
                                    };

      points = this.ToView(points);

      return Rectangle.FromLTRB(points[0].X, points[0].Y, points[1].X, points[1].Y);
    }

    public RectangleF ToView(RectangleF rect)
    {
      PointF[] points = new PointF[]{ new PointF(rect.Left, rect.Top),
                                      new PointF(rect.Right, rect.Bottom)
                                    };

      points = ToView(points, this);

      return RectangleF.FromLTRB(points[0].X, points[0].Y, points[1].X, points[1].Y);

    }

    /// <summary>
    /// A null list yields null rather than an empty list; otherwise the result has one view point
    /// per input, in order.
    /// </summary>
    public List<Point2D> ToView(List<Point2D> points)
    {
      if (points == null)
        return null;

      List<Point2D> result = new List<Point2D>(points.Count);
      foreach (var point in points)
      {
        result.Add(ToView(point, this));
      }
      return result;
    }

    /// <summary>
    /// This returns an empty list when either zoom is zero, before points is read.
    /// </summary>
    public static List<Point2D> ToStack(List<Point2D> points, Transform t)
    {
      List<Point2D> result = new List<Point2D>(0);

      // exit if ZoomX or ZoomY is 0
      if (t.ZoomX == 0.0 || t.ZoomY == 0.0)
        return result;

      result = new List<Point2D>(points.Count);
      foreach (var point in points)
      {
        result.Add(ToStack(point, t));
      }

      return result;
    }

    public static Point2D ToView(Point2D point, Transform t, bool isAlignedToPixelCenter = false)
    {
      int x = (int)((point.X - t.ScopeX + (isAlignedToPixelCenter ? 0.5 : 0)) * t.ZoomX - t.ViewX);
      int y = (int)((point.Y - t.ScopeY + (isAlignedToPixelCenter ? 0.5 : 0)) * t.ZoomY - t.ViewY);
      return new Point2D(x, y);
    }

    public Bounds2D ToView(Bounds2D bounds)
    {
      return ToView(bounds, this);
    }

    private static Point2D ToStack(Point2D point, Transform t)
    {
      if (t.ZoomX == 0.0 || t.ZoomY == 0.0)
      {
        return new Point2D(0, 0);
      }

      int x = (int)((point.X + t.ViewX) / t.ZoomX + t.ScopeX);
      int y = (int)((point.Y + t.ViewY) / t.ZoomY + t.ScopeY);
      return new Point2D(x, y);
    }

    /// <summary>
    /// Builds a new Polygon with the contour and each hole mapped separately; the hole list is
    /// created only when the source has one, and a null contour stays null.
    /// </summary>
    private static Polygon ToView(Polygon polygon, Transform t)
    {
      if (polygon == null)
        return null;
      Polygon result = new Polygon();
      result.Contour = t.ToView(polygon.Contour);

      if (polygon.Holes != null)
      {
        result.Holes = new List<List<Point2D>>(polygon.Holes.Count);
        foreach (var hole in polygon.Holes)
        {
          result.Holes.Add(t.ToView(hole));
        }
      }

      return result;
    }

    /// <summary>
    /// Mirrors the polygon ToView with the inverse mapping; a zero zoom turns the contour and every
    /// hole into empty lists.
    /// </summary>
    private static Polygon ToStack(Polygon polygon, Transform t)
    {
      if (polygon == null)
        return null;
      Polygon result = new Polygon();
      result.Contour = ToStack(polygon.Contour, t);

      if (polygon.Holes != null)
      {
        result.Holes = new List<List<Point2D>>(polygon.Holes.Count);
        foreach (var hole in polygon.Holes)
        {
          result.Holes.Add(ToStack(hole, t));
        }
      }

      return result;
    }


    /// <summary>
    /// Maps the (X1, Y1) and (X2, Y2) corners through the list overload and rebuilds a Bounds2D
    /// from the results.
    /// </summary>
    private static Bounds2D ToView(Bounds2D bounds, Transform t)
    {
      List<Point2D> points = new List<Point2D>(2) { new Point2D(bounds.X1, bounds.Y1), new Point2D(bounds.X2, bounds.Y2) };
      List<Point2D> v = t.ToView(points);
      return new Bounds2D(v[0].X, v[0].Y, v[1].X, v[1].Y);
    }


    public Bounds2D ToStack(Bounds2D bounds)
    {
      List<Point2D> points = new List<Point2D>(2) { new Point2D(bounds.X1, bounds.Y1), new Point2D(bounds.X2, bounds.Y2) };
      List<Point2D> v = Transform.ToStack(points, this);
      return new Bounds2D(v[0].X, v[0].Y, v[1].X, v[1].Y);

    }

  }
}
