using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.visionui
{
    /// <summary>
    /// What a magic wand click grows a region from: the clicked location and plane, the part of
    /// the image to search (on a grid scaled by the zoom when the view shows the image below 1:1),
    /// the visible channels with their minimums, the tolerance and which pixels it lets in.
    /// </summary>
    public class ViewModelInfo
    {
        /// <summary>The visible channels and the value subtracted from each before comparing.</summary>
        public Dictionary<uint, float> Minimums { get; set; }

        /// <summary>The part of the image searched, in the coordinates of <see cref="ScopeView"/>.</summary>
        public Rectangle CurrentView { get; set; }

        /// <summary>The bounds of the whole image (scaled like <see cref="CurrentView"/>).</summary>
        public Rectangle ScopeView { get; set; }

        public Document Document { get; set; }

        public int Frame { get; set; }

        /// <summary>The clicked location, in the coordinates of <see cref="CurrentView"/>.</summary>
        public Point Location { get; set; }

        public int Plane { get; set; }

        public int FirstPlane { get; set; }

        public int LastPlane { get; set; }

        /// <summary>How far (in intensity) a pixel may be from the clicked one.</summary>
        public double ToleranceThreshold { get; set; }

        /// <summary>The zoom of the view; below 1 the search grid is scaled by the zoom factors.</summary>
        public double Zoom { get; set; }

        public double ZoomFactorX { get; set; }

        public double ZoomFactorY { get; set; }

        /// <summary>Whether the region grows into the neighbouring planes (FirstPlane..LastPlane).</summary>
        public bool Is3D { get; set; }

        /// <summary>Whether holes in the region are kept; otherwise they are filled.</summary>
        public bool UseHoles { get; set; }

        /// <summary>Which pixels the tolerance lets in, see <see cref="AbstractSpotCreationTool.ThresholdLimit"/>.</summary>
        public int ThresholdLimits { get; set; }
    }

    /// <summary>Names of the magic wand's tolerance modes.</summary>
    public abstract class AbstractSpotCreationTool
    {
        public static class ThresholdLimit
        {
            /// <summary>Bright objects: pixels not darker than the clicked one less the tolerance.</summary>
            public const int ShowLowerLimit = 0;

            /// <summary>Dark objects: pixels not brighter than the clicked one plus the tolerance.</summary>
            public const int ShowUpperLimit = 1;

            /// <summary>Pixels within the tolerance of the clicked one, either way.</summary>
            public const int ShowUpperAndLowerLimit = 2;
        }
    }

    /// <summary>
    /// Grows the region of connected pixels around the clicked one whose intensity (the largest of
    /// the visible channels, less their minimums) the tolerance lets in; one region mask geometry
    /// per plane, in image coordinates.
    /// </summary>
    public abstract class MagicWandJob : Job
    {
        private readonly IImage5D m_scope;
        protected List<Geometry> m_polylines;

        protected MagicWandJob(IImage5D scope, ViewModelInfo info)
        {
            m_scope = scope;
            Info = info;
        }

        public ViewModelInfo Info { get; }

        /// <summary>The grown region, one geometry per plane it reaches; null before the job ran.</summary>
        public List<Geometry> getPolylineList() => m_polylines;

        public int getTargetFrame() => Info.Frame;

        public override JobResult run(IProgressMonitor monitor)
        {
            Rectangle view = Rectangle.Intersect(Info.CurrentView, Info.ScopeView);
            Point seed = Info.Location;
            if (m_scope == null || view.IsEmpty || !view.Contains(seed) || Info.Minimums == null || Info.Minimums.Count == 0)
                return JobResult.Error;

            int first = Info.Is3D ? Math.Min(Info.FirstPlane, Info.Plane) : Info.Plane;
            int last = Info.Is3D ? Math.Max(Info.LastPlane, Info.Plane) : Info.Plane;
            int w = view.Width, h = view.Height, planes = last - first + 1;
            double[][] values = new double[planes][];
            IPixelReader2D reader = m_scope.Get2D();
            for (int p = 0; p < planes; p++)
            {
                if (monitor != null && monitor.IsCanceled)
                    return JobResult.Cancel;
                values[p] = ReadPlane(reader, view, first + p);
                if (values[p] == null)
                    return JobResult.Error;
            }

            double seedValue = values[Info.Plane - first][(seed.Y - view.Y) * w + seed.X - view.X];
            if (!Accepts(seedValue, seedValue))
                return JobResult.Error;
            bool[][] region = Grow(values, w, h, (seed.X - view.X, seed.Y - view.Y, Info.Plane - first), v => Accepts(v, seedValue));
            m_polylines = new List<Geometry>();
            for (int p = 0; p < planes; p++)
            {
                if (!Info.UseHoles)
                    FillHoles(region[p], w, h);
                RegionMask mask = ToRegionMask(region[p], w, h, view.Location);
                if (!mask.IsEmpty)
                    m_polylines.Add(new RegionMaskGeometry(mask, first + p));
            }
            return JobResult.OK;
        }

        private bool Accepts(double value, double seedValue)
        {
            // a pixel no channel lifts to its minimum is never in; without a tolerance, every other one is
            double tolerance = Info.ToleranceThreshold;
            if (value < 0)
                return false;
            if (tolerance <= 0)
                return true;
            switch (Info.ThresholdLimits)
            {
                case AbstractSpotCreationTool.ThresholdLimit.ShowLowerLimit:
                    return value >= seedValue - tolerance;
                case AbstractSpotCreationTool.ThresholdLimit.ShowUpperLimit:
                    return value <= seedValue + tolerance;
                default:
                    return Math.Abs(value - seedValue) <= tolerance;
            }
        }

        /// <summary>The largest value of the visible channels (less their minimums) of each pixel of the view.</summary>
        private double[] ReadPlane(IPixelReader2D reader, Rectangle view, int plane)
        {
            double[] result = Enumerable.Repeat(double.MinValue, view.Width * view.Height).ToArray();
            foreach (KeyValuePair<uint, float> channel in Info.Minimums)
            {
                Array data = m_scope.PixelType.Info().CreateArray(result.Length);
                if (!reader.ReadArray(Info.ScopeView, view, data, Info.Frame, plane, (int)channel.Key))
                    return null;
                for (int i = 0; i < result.Length; i++)
                    result[i] = Math.Max(result[i], Convert.ToDouble(data.GetValue(i)) - channel.Value);
            }
            return result;
        }

        /// <summary>The pixels connected to the seed (4-connected in a plane, and across planes) that are let in.</summary>
        private static bool[][] Grow(double[][] values, int w, int h, (int x, int y, int p) seed, Func<double, bool> accepts)
        {
            bool[][] region = values.Select(v => new bool[v.Length]).ToArray();
            var open = new Stack<(int x, int y, int p)>();
            open.Push(seed);
            region[seed.p][seed.y * w + seed.x] = true;
            while (open.Count > 0)
            {
                var (x, y, p) = open.Pop();
                foreach (var (nx, ny, np) in new[] { (x - 1, y, p), (x + 1, y, p), (x, y - 1, p), (x, y + 1, p), (x, y, p - 1), (x, y, p + 1) })
                {
                    if (nx < 0 || ny < 0 || np < 0 || nx >= w || ny >= h || np >= values.Length)
                        continue;
                    int i = ny * w + nx;
                    if (region[np][i] || !accepts(values[np][i]))
                        continue;
                    region[np][i] = true;
                    open.Push((nx, ny, np));
                }
            }
            return region;
        }

        /// <summary>Adds to the region the pixels it encloses: those not reachable from the view's border outside it.</summary>
        private static void FillHoles(bool[] region, int w, int h)
        {
            bool[] outside = new bool[region.Length];
            var open = new Stack<int>();
            for (int x = 0; x < w; x++)
            {
                open.Push(x);
                open.Push((h - 1) * w + x);
            }
            for (int y = 0; y < h; y++)
            {
                open.Push(y * w);
                open.Push(y * w + w - 1);
            }
            while (open.Count > 0)
            {
                int i = open.Pop();
                if (outside[i] || region[i])
                    continue;
                outside[i] = true;
                int x = i % w, y = i / w;
                if (x > 0) open.Push(i - 1);
                if (x < w - 1) open.Push(i + 1);
                if (y > 0) open.Push(i - w);
                if (y < h - 1) open.Push(i + w);
            }
            for (int i = 0; i < region.Length; i++)
                region[i] = !outside[i];
        }

        /// <summary>The region as a mask in image coordinates (a scaled grid's pixels become blocks).</summary>
        private RegionMask ToRegionMask(bool[] region, int w, int h, Point origin)
        {
            bool scaled = Info.Zoom > 0 && Info.Zoom < 1 && Info.ZoomFactorX > 0 && Info.ZoomFactorY > 0;
            double sx = scaled ? Info.ZoomFactorX : 1, sy = scaled ? Info.ZoomFactorY : 1;
            var builder = new SimpleRegionMaskBuilder();
            for (int y = 0; y < h; y++)
            {
                int gy = origin.Y + y;
                int y1 = (int)Math.Floor(gy / sy), y2 = (int)Math.Floor((gy + 1) / sy) - 1;
                int x = 0;
                while (x < w)
                {
                    if (!region[y * w + x])
                    {
                        x++;
                        continue;
                    }
                    int start = x;
                    while (x < w && region[y * w + x])
                        x++;
                    var item = new ScanlineItem
                    {
                        X1 = (int)Math.Floor((origin.X + start) / sx),
                        X2 = (int)Math.Floor((origin.X + x) / sx) - 1
                    };
                    for (int row = y1; row <= y2; row++)
                        builder.AddScanlineItem(row, item);
                }
            }
            return builder.GetRegionMask();
        }
    }

    /// <summary>The magic wand's preview of the region under the mouse (on the current plane).</summary>
    public partial class PreviewCreationJob : MagicWandJob
    {
        public static readonly object Family = new object();

        public PreviewCreationJob(IImage5D scope, ViewModelInfo info)
            : base(scope, info)
        {
        }

        public override bool belongsTo(object family) => family == Family;
    }

    /// <summary>The magic wand's region of a click, to become an object of the document.</summary>
    public class ObjectCreationJob : MagicWandJob
    {
        public static readonly object Family = new object();

        public ObjectCreationJob(IImage5D scope, ViewModelInfo info, Document document)
            : base(scope, info)
        {
            Document = document;
        }

        public Document Document { get; }

        public override bool belongsTo(object family) => family == Family;
    }
}
