/*
 * Computes where a plane cuts the source volume and writes that cut as a new image into the target
 * storage. Run attaches the progress monitor to the target storage only while RunCore runs.
 * RunCore first calls CalcSectionalRect, which intersects the plane with the volume box and stores
 * four corners and two unit vectors in m_sectionalRect. It then sizes the output, initialises the
 * target scope and passes every tile of every frame to ProcessTile. Info and SectionalPlane must
 * be set before Run.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.math;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace projection;

internal partial class SectionalPlaneCalculator
{
    /// <summary>
    /// Cross-section rectangle in volume coordinates, filled by CalcSectionalRect; the unit vectors
    /// are the directions Get3DLocation steps along for x (horizontal) and y (vertical).
    /// </summary>
    private struct SectionalRect
    {
        public Point3D TopLeft;

        public Point3D TopRight;

        public Point3D BottomLeft;

        public Point3D BottomRight;

        public Vector3D VerticalUnitVector;

        public Vector3D HorizontalUnitVector;
    }

    private readonly TileCache m_tileCache = new TileCache();

    private ProjectionInfo m_info;

    private Plane3D m_sectionalPlane;

    private Volume3D m_volume;

    private SectionalRect m_sectionalRect;

    /// <summary>
    /// Output-to-source size ratio, never above 1.0; set in RunCore.
    /// </summary>
    private double m_scale;

    public JobResult Run(IProgressMonitor monitor)
    {
        try
        {
            // Detached in finally, so the storage does not keep this monitor after Run returns or
            // throws.
            m_info.TargetStorage.SetProgressMonitor(monitor);
            return RunCore(monitor);
        }
        finally
        {
            m_info.TargetStorage.SetProgressMonitor(null);
        }
    }

    public ProjectionInfo Info
    {
        get => m_info;
        set => m_info = value;
    }

    public Plane3D SectionalPlane
    {
        get => m_sectionalPlane;
        set => m_sectionalPlane = value;
    }

    private JobResult RunCore(IProgressMonitor monitor)
    {
        // Must come first, since everything below reads m_sectionalRect; if the plane misses the
        // volume, the rectangle keeps whatever it held before.
        CalcSectionalRect();
        Vector3D horizontal = new Vector3D(m_sectionalRect.BottomLeft, m_sectionalRect.BottomRight);
        Vector3D vertical = new Vector3D(m_sectionalRect.BottomLeft, m_sectionalRect.TopLeft);
        float num = (float)horizontal.Length;
        float num2 = (float)vertical.Length;
        // Preview only shrinks: scale is the least of 1.0 and the two preview/edge ratios, which
        // keeps the aspect ratio. Example: a 2000 x 500 section and a 1000 x 1000 preview give
        // ratios 0.5 and 2.0, so scale 0.5 and an output of 1000 x 250.
        m_scale = 1.0;
        if (!m_info.FullResolution)
        {
            float num3 = (float)((float)m_info.PreviewSize.Width / num);
            float num4 = (float)((float)m_info.PreviewSize.Height / num2);
            if (num3 < m_scale)
            {
                m_scale = num3;
            }
            if (num4 < m_scale)
            {
                m_scale = num4;
            }
        }
        int num5 = (int)Math.Round(m_scale * num);
        int num6 = (int)Math.Round(m_scale * num2);
        PixelSize targetPixelSize = new PixelSize(1.0, 1.0, 1.0);
        // Edge vectors are scaled per axis by the source pixel size, so the target pixel size
        // follows anisotropic voxels; target Z stays 1.0.
        PixelSize pixelSize = m_info.SourceScope.PixelSize;
        double sizeX = pixelSize.X;
        horizontal.X *= sizeX;
        double sizeY = pixelSize.Y;
        horizontal.Y *= sizeY;
        double sizeZ = pixelSize.Z;
        horizontal.Z *= sizeZ;
        vertical.X *= sizeX;
        vertical.Y *= sizeY;
        vertical.Z *= sizeZ;
        // Physical edge length over output pixels; a 200-unit edge drawn as 1000 pixels gives 0.2.
        targetPixelSize = new PixelSize(horizontal.Length / (double)num5, targetPixelSize.Y, targetPixelSize.Z);
        targetPixelSize = new PixelSize(targetPixelSize.X, vertical.Length / (double)num6, targetPixelSize.Z);
        // Corners are multiplied by m_scale, scaling them about the origin; the unit vectors stay
        // unchanged.
        Point3D point3D = m_sectionalRect.BottomLeft * m_scale;
        m_sectionalRect.BottomLeft = point3D;
        point3D = m_sectionalRect.BottomRight * m_scale;
        m_sectionalRect.BottomRight = point3D;
        point3D = m_sectionalRect.TopLeft * m_scale;
        m_sectionalRect.TopLeft = point3D;
        point3D = m_sectionalRect.TopRight * m_scale;
        m_sectionalRect.TopRight = point3D;
        m_info.TargetStorage.InitTargetScope(m_info.SourceScope, m_info.SourceChannels, targetPixelSize);
        Range rangeT = m_info.RangeT;
        // Inclusive frame count: RangeT 3 to 7 gives 5 frames, which the loop below indexes 0 to
        // 4.
        int num7 = 1 - rangeT.Start + rangeT.End;
        Rectangle rect = new Rectangle(0, 0, num5, num6);
        m_info.TargetStorage.InitTargetPlanesFrames(rect, 1, num7);
        // Tiles are 1024 x 50 pixels; total work is one unit per tile per frame, matching the
        // one-unit SubProgressMonitor each tile gets.
        Size size = new Size(1024, 50);
        Rectangle rect2 = new Rectangle(0, 0, num5, num6);
        TilingStrategy tilingStrategy = new TilingStrategy(rect2, size);
        double totalWork = tilingStrategy.TileCount * num7;
        monitor.BeginTask(string.Empty, totalWork);
        for (int i = 0; i < num7; i++)
        {
            foreach (Rectangle item in tilingStrategy)
            {
                // Checked before each tile; a cancel returns at once, skipping all remaining tiles
                // and frames.
                if (monitor.IsCanceled)
                {
                    return JobResult.Cancel;
                }
                SubProgressMonitor monitor2 = new SubProgressMonitor(monitor, 1.0);
                ProcessTile(item, i, monitor2);
                monitor2.Done();
            }
        }
        return JobResult.Ok;
    }

    /// <summary>
    /// Fits a rectangle in the plane around its cut through the box from RangeX.Start to RangeX.End
    /// + 1, RangeY.Start to RangeY.End + 1 and RangeZ.Start - 1 to RangeZ.End. On a miss it returns
    /// without writing m_sectionalRect.
    /// </summary>
    private void CalcSectionalRect()
    {
        m_volume.X = m_info.RangeX.Start;
        m_volume.Y = m_info.RangeY.Start;
        m_volume.Z = m_info.RangeZ.Start - 1f;
        m_volume.X2 = m_info.RangeX.End + 1f;
        m_volume.Y2 = m_info.RangeY.End + 1f;
        float num = m_info.RangeZ.End;
        m_volume.Z2 = num;
        // A normal with no X or Y part is a plane parallel to XY: the corners are the box's XY
        // extent at the plane's Z, with +X horizontal and +Y vertical, and a Z outside the box is
        // a miss.
        if (m_sectionalPlane.NormalVector.X == 0.0 && m_sectionalPlane.NormalVector.Y == 0.0)
        {
            float num2 = (float)m_sectionalPlane.Point.Z;
            if (num2 < m_volume.Z || num2 > (double)num)
            {
                return;
            }
            double num3 = num2;
            m_sectionalRect.TopLeft = new Point3D(m_volume.X, m_volume.Y2, num3);
            m_sectionalRect.TopRight = new Point3D(m_volume.X2, m_volume.Y2, num3);
            m_sectionalRect.BottomLeft = new Point3D(m_volume.X, m_volume.Y, num3);
            m_sectionalRect.BottomRight = new Point3D(m_volume.X2, m_volume.Y, num3);
            m_sectionalRect.VerticalUnitVector = new Vector3D(0.0, 1.0, 0.0);
            m_sectionalRect.HorizontalUnitVector = new Vector3D(1.0, 0.0, 0.0);
            return;
        }
        // General case: intersect the plane with all twelve box edges, four along each axis.
        List<Point3D> list = new List<Point3D>();
        Point3D end = m_volume.P100;
        Point3D start = m_volume.P000;
        Line3D line = new Line3D(start, end);
        Point3D item = Plane3D.Intersection(m_sectionalPlane, line);
        list.Add(item);
        end = m_volume.P101;
        start = m_volume.P001;
        line = new Line3D(start, end);
        item = Plane3D.Intersection(m_sectionalPlane, line);
        list.Add(item);
        end = m_volume.P110;
        start = m_volume.P010;
        line = new Line3D(start, end);
        item = Plane3D.Intersection(m_sectionalPlane, line);
        list.Add(item);
        end = m_volume.P111;
        start = m_volume.P011;
        line = new Line3D(start, end);
        item = Plane3D.Intersection(m_sectionalPlane, line);
        list.Add(item);
        end = m_volume.P010;
        start = m_volume.P000;
        line = new Line3D(start, end);
        item = Plane3D.Intersection(m_sectionalPlane, line);
        list.Add(item);
        end = m_volume.P011;
        start = m_volume.P001;
        line = new Line3D(start, end);
        item = Plane3D.Intersection(m_sectionalPlane, line);
        list.Add(item);
        end = m_volume.P110;
        start = m_volume.P100;
        line = new Line3D(start, end);
        item = Plane3D.Intersection(m_sectionalPlane, line);
        list.Add(item);
        end = m_volume.P111;
        start = m_volume.P101;
        line = new Line3D(start, end);
        item = Plane3D.Intersection(m_sectionalPlane, line);
        list.Add(item);
        end = m_volume.P001;
        start = m_volume.P000;
        line = new Line3D(start, end);
        item = Plane3D.Intersection(m_sectionalPlane, line);
        list.Add(item);
        end = m_volume.P011;
        start = m_volume.P010;
        line = new Line3D(start, end);
        item = Plane3D.Intersection(m_sectionalPlane, line);
        list.Add(item);
        end = m_volume.P101;
        start = m_volume.P100;
        line = new Line3D(start, end);
        item = Plane3D.Intersection(m_sectionalPlane, line);
        list.Add(item);
        end = m_volume.P111;
        start = m_volume.P110;
        line = new Line3D(start, end);
        item = Plane3D.Intersection(m_sectionalPlane, line);
        list.Add(item);
        // Drops points flagged invalid or lying outside the box. Fewer than three left is a miss;
        // duplicates, as from a plane through a box corner, are kept and count toward the three.
        list.RemoveAll(IsPointInvalid);
        if (list.Count < 3)
        {
            return;
        }
        // After the descending sort, list[0] has the highest Z and the last entry the lowest;
        // these anchor the top and bottom lines.
        list.Sort(SortZ);
        // Perpendicular to both normals, this lies in the plane and parallel to the bottom face,
        // and gives the horizontal direction of both lines.
        Vector3D vector3D2 = Vector3D.CrossProduct(m_volume.Bottom.NormalVector, m_sectionalPlane.NormalVector);
        Vector3D unitVector = vector3D2.UnitVector;
        Point3D bottomPoint = list[list.Count - 1];
        Line3D line2 = new Line3D(bottomPoint, unitVector);
        Point3D topPoint = list[0];
        Line3D line3 = new Line3D(topPoint, unitVector);
        // The min and max of GetLengthAnkathete over all points, per line, place the left and
        // right corners at line.Point + line.Vector * value.
        float val = float.MaxValue;
        float val2 = float.MinValue;
        float val3 = float.MaxValue;
        float val4 = float.MinValue;
        for (int i = 0; i < list.Count; i++)
        {
            Point3D point = list[i];
            float lengthTop = (float)Algebra.GetLengthAnkathete(line3, point);
            val = Math.Min(val, lengthTop);
            val2 = Math.Max(val2, lengthTop);
            Point3D point2 = list[i];
            float lengthBottom = (float)Algebra.GetLengthAnkathete(line2, point2);
            val3 = Math.Min(val3, lengthBottom);
            val4 = Math.Max(val4, lengthBottom);
        }
        vector3D2 = line3.Vector * val;
        item = line3.Point + vector3D2;
        m_sectionalRect.TopLeft = item;
        vector3D2 = line3.Vector * val2;
        item = line3.Point + vector3D2;
        m_sectionalRect.TopRight = item;
        vector3D2 = line2.Vector * val3;
        item = line2.Point + vector3D2;
        m_sectionalRect.BottomLeft = item;
        vector3D2 = line2.Vector * val4;
        item = line2.Point + vector3D2;
        m_sectionalRect.BottomRight = item;
        vector3D2 = new Vector3D(m_sectionalRect.BottomLeft, m_sectionalRect.TopLeft);
        Vector3D unitVector2 = vector3D2.UnitVector;
        m_sectionalRect.VerticalUnitVector = unitVector2;
        m_sectionalRect.HorizontalUnitVector = unitVector;
    }

    /// <summary>
    /// Returns BottomLeft + x * horizontal + y * vertical, so y grows toward the top edge; x = 3, y
    /// = 2 gives BottomLeft + 3H + 2V.
    /// </summary>
    private Point3D Get3DLocation(int x, int y)
    {
        Vector3D vector3D = m_sectionalRect.VerticalUnitVector * (double)y;
        Vector3D vector3D2 = m_sectionalRect.HorizontalUnitVector * (double)x;
        return m_sectionalRect.BottomLeft + vector3D2 + vector3D;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    private bool IsPointInvalid(Point3D point)
    {
        bool result;
        if (!point.IsInvalid && m_volume.Contains(point))
        {
            result = false;
            return result;
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Arguments compared in reverse, giving descending Z order.
    /// </summary>
    private static int SortZ(Point3D p1, Point3D p2)
    {
        return p2.Z.CompareTo(p1.Z);
    }
}
