/*
 * Rasterizes a rectangle, given by axis-aligned bounds, after rotating it by an angle in radians
 * about its center. A rotation by a multiple of a quarter turn returns a RectangleRegionMask over
 * the rotated box. Any other angle rotates the four corners, turns the non-level sides into line
 * equations and fills each row between the leftmost and rightmost crossing.
 */
using calnera.objectstore.geometry;

using System.Linq;

namespace calnera.objectstore.regionmask;

public class RectangleRegionMaskBuilder
{
    public static RegionMask GetRegionMask(Bounds2D bounds2D, double rotation = 0)
    {
        double extentX = bounds2D.SizeX / 2.0;
        double extentY = bounds2D.SizeY / 2.0;

        double centerX = (bounds2D.X1 + bounds2D.X2) / 2.0;
        double centerY = (bounds2D.Y1 + bounds2D.Y2) / 2.0;

        double sin = Math.Sin(rotation);
        double cos = Math.Cos(rotation);

        // Half sizes of the box enclosing the rotated rectangle; at a quarter turn sin is ±1 and
        // cos near 0, so the half sizes swap.
        double bboxSizeX = Math.Abs(cos) * extentX + Math.Abs(sin) * extentY;
        double bboxSizeY = Math.Abs(sin) * extentX + Math.Abs(cos) * extentY;

        // Ceiling and floor round inward, so the box keeps only integer coordinates within the
        // exact extent.
        Bounds2D rotatedBounds2D = new Bounds2D()
        {
            X1 = (int)Math.Ceiling(centerX - bboxSizeX),
            X2 = (int)Math.Floor(centerX + bboxSizeX),
            Y1 = (int)Math.Ceiling(centerY - bboxSizeY),
            Y2 = (int)Math.Floor(centerY + bboxSizeY),
        };

        if (IsNinetyRotation(rotation))
        {
            return new RectangleRegionMask(rotatedBounds2D);
        }

        Point2DD[] points = new Point2DD[4]
        {
            new Point2DD(-extentX, extentY),
            new Point2DD(extentX, extentY),
            new Point2DD(extentX, -extentY),
            new Point2DD(-extentX, -extentY),
        };

        for (int i = 0; i < 4; i++)
        {
            Point2DD p = points[i];
            points[i] = new Point2DD(centerX + p.X * cos - p.Y * sin, centerY + p.X * sin + p.Y * cos);
        }

        // Each edge joins a corner to the one before it, starting from the last corner to close
        // the outline; level edges come back null.
        Edge[] edges = new Edge[points.Length];
        var p2 = points.Last();
        for (int i = 0; i < points.Length; i++)
        {
            edges[i] = CreateEdge(points[i], p2);
            p2 = points[i];
        }

        Scanline[] scanlines = new Scanline[rotatedBounds2D.SizeY];
        int index = 0;

        for (int y = rotatedBounds2D.Y1; y <= rotatedBounds2D.Y2; y++)
        {
            scanlines[index] = ExtractScanline(edges, y);

            index++;
        }

        return new RegionMask(rotatedBounds2D, scanlines);
    }

    private static bool IsNinetyRotation(double rotation)
    {
        // Reduces the angle into [0, π/2): π gives 0 and -π/4 gives π/4, so only angles at or just
        // above a quarter-turn multiple pass the 1e-6 test.
        double absRotation = rotation % (Math.PI / 2);
        if (absRotation < 0)
        {
            absRotation += (Math.PI / 2);
        }

        return (absRotation < 0.000001);
    }

    private static Edge CreateEdge(Point2DD p1, Point2DD p2)
    {
        double dY = p2.Y - p1.Y;
        if (dY == 0)
        {
            return null;
        }

        return new Edge
        {
            Slope = (p2.X - p1.X) / dY,
            X = p1.X,
            Y = p1.Y,
            MinY = Math.Min(p1.Y, p2.Y),
            MaxY = Math.Max(p1.Y, p2.Y),
        };
    }

    private static Scanline ExtractScanline(Edge[] edges, int y)
    {
        double xMin = double.PositiveInfinity;
        double xMax = double.NegativeInfinity;

        foreach (Edge edge in edges)
        {
            // Only edges whose y range includes the row count; the crossing x follows from the
            // stored point and the dx/dy slope.
            if (edge == null || y < edge.MinY || y > edge.MaxY)
            {
                continue;
            }

            double x = edge.X + (y - edge.Y) * edge.Slope;

            xMin = Math.Min(xMin, x);
            xMax = Math.Max(xMax, x);
        }

        if (double.IsInfinity(xMin))
        {
            return Scanline.Empty;
        }

        // Rounding inward keeps pixels within the outline; a sliver narrower than one pixel can
        // leave xMax below xMin, giving an empty row.
        xMin = Math.Ceiling(xMin);
        xMax = Math.Floor(xMax);

        if (xMax < xMin)
        {
            return Scanline.Empty;
        }

        return Scanline.Full((int)xMin, (int)xMax);
    }

    private class Edge
    {
        public double Slope;
        public double X;
        public double Y;
        public double MinY;
        public double MaxY;
    }
}
