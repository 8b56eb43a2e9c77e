using System;
using System.Collections.Generic;
using System.Drawing;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.visionui
{
    /// <summary>
    /// What a magic wand click grows an object from: the seed (Location, in the view's scaled pixels) on a plane
    /// and frame, the viewed region and its zoom, the planes to grow through and the lowest intensity per
    /// channel a voxel of the object has.
    /// </summary>
    public class ViewModelInfo
    {
        public Dictionary<uint, float> Minimums { get; set; } = new Dictionary<uint, float>();
        public Rectangle CurrentView { get; set; }
        public Document Document { get; set; }
        public int Frame { get; set; }
        public Point Location { get; set; }
        public int Plane { get; set; }
        public int FirstPlane { get; set; }
        public int LastPlane { get; set; }
        public Rectangle ScopeView { get; set; }
        public int ToleranceThreshold { get; set; }
        public double ZoomFactorX { get; set; } = 1;
        public double ZoomFactorY { get; set; } = 1;
        public double Zoom { get; set; } = 1;
        public bool Is3D { get; set; }
        public bool UseHoles { get; set; }
        public int ThresholdLimits { get; set; }
    }

    /// <summary>Grows a connected region from a seed over a mask of a box (row by row, plane by plane).</summary>
    internal static class RegionGrowing
    {
        /// <summary>Marks (as 1) the voxels connected to the seed (6-neighbourhood) that are inside; false if the seed is not.</summary>
        public static bool Grow(Func<int, int, int, bool> inside, int width, int height, int depth, int sx, int sy, int sz, byte[][] result)
        {
            if (sx < 0 || sy < 0 || sz < 0 || sx >= width || sy >= height || sz >= depth || !inside(sx, sy, sz))
                return false;
            var queue = new Queue<(int, int, int)>();
            result[sz][sy * width + sx] = 1;
            queue.Enqueue((sx, sy, sz));
            while (queue.Count > 0)
            {
                var (x, y, z) = queue.Dequeue();
                Visit(x - 1, y, z); Visit(x + 1, y, z); Visit(x, y - 1, z); Visit(x, y + 1, z); Visit(x, y, z - 1); Visit(x, y, z + 1);
            }
            return true;

            void Visit(int x, int y, int z)
            {
                if (x < 0 || y < 0 || z < 0 || x >= width || y >= height || z >= depth || result[z][y * width + x] != 0 || !inside(x, y, z))
                    return;
                result[z][y * width + x] = 1;
                queue.Enqueue((x, y, z));
            }
        }

        /// <summary>One region mask geometry per plane that holds part of the region, placed at the box's origin.</summary>
        public static List<Geometry> ToGeometries(byte[][] planes, Rectangle box, int firstPlane)
        {
            var geometries = new List<Geometry>();
            var bounds = new Bounds2D(box.X, box.Y, box.X + box.Width - 1, box.Y + box.Height - 1);
            for (int i = 0; i < planes.Length; i++)
            {
                if (Array.IndexOf(planes[i], (byte)1) < 0)
                    continue;
                geometries.Add(new RegionMaskGeometry(RegionMaskOperations.ReadFromBuffer(bounds, planes[i], 0, (byte)1), firstPlane + i));
            }
            return geometries;
        }
    }

    /// <summary>
    /// The magic wand's object: the voxels of the viewed region, from the first to the last plane (the seed's
    /// plane only when not 3D), that are connected to the seed and reach the minimum intensity of one of the
    /// channels.
    /// </summary>
    public class ObjectCreationJob : Job
    {
        public static readonly object Family = new object();

        private readonly IImage5D m_scope;
        private readonly ViewModelInfo m_info;
        private readonly Document m_document;
        private List<Geometry> m_geometries = new List<Geometry>();

        public ObjectCreationJob(IImage5D scope, ViewModelInfo info, Document document)
        {
            m_scope = scope;
            m_info = info;
            m_document = document;
            Name = "Magic Wand";
        }

        public override bool belongsTo(object family) => family == Family || base.belongsTo(family);

        public List<Geometry> getPolylineList() => m_geometries;

        public override JobResult run(IProgressMonitor monitor)
        {
            Rectangle view = m_info.CurrentView;
            int first = m_info.Is3D ? Math.Min(m_info.FirstPlane, m_info.LastPlane) : m_info.Plane;
            int last = m_info.Is3D ? Math.Max(m_info.FirstPlane, m_info.LastPlane) : m_info.Plane;
            if (m_scope == null || view.Width <= 0 || view.Height <= 0 || m_info.Minimums.Count == 0)
                return JobResult.Failed;
            int depth = last - first + 1;
            var scaled = new Rectangle(0, 0, (int)Math.Round(m_scope.Bounds.SizeX * m_info.ZoomFactorX), (int)Math.Round(m_scope.Bounds.SizeY * m_info.ZoomFactorY));
            var reader = m_scope.Get2D();
            var planes = new byte[depth][];
            var inside = new bool[depth][];
            int size = view.Width * view.Height;
            var values = new float[size];
            for (int i = 0; i < depth; i++)
            {
                if (IsCanceled)
                    return JobResult.Aborted;
                planes[i] = new byte[size];
                inside[i] = new bool[size];
                foreach (var channel in m_info.Minimums)
                {
                    if (!Read(reader, scaled, view, values, first + i, (int)channel.Key))
                        continue;
                    for (int p = 0; p < size; p++)
                        inside[i][p] |= values[p] >= channel.Value;
                }
            }
            if (!RegionGrowing.Grow((x, y, z) => inside[z][y * view.Width + x], view.Width, view.Height, depth,
                m_info.Location.X - view.X, m_info.Location.Y - view.Y, m_info.Plane - first, planes))
                return JobResult.Failed;
            m_geometries = RegionGrowing.ToGeometries(planes, view, first);
            return JobResult.Success;
        }

        /// <summary>Reads a channel's plane of the region in the image's own pixel type (gray types only) as floats.</summary>
        private bool Read(IPixelReader2D reader, Rectangle scaled, Rectangle view, float[] values, int z, int channel)
        {
            int size = values.Length;
            switch (m_scope.PixelType)
            {
                case PixelType.UInt8:
                    var bytes = new byte[size];
                    if (!reader.Read<byte>(scaled, view, new Span<byte>(bytes), m_info.Frame, z, channel)) return false;
                    for (int p = 0; p < size; p++) values[p] = bytes[p];
                    return true;
                case PixelType.UInt16:
                    var shorts = new ushort[size];
                    if (!reader.Read<ushort>(scaled, view, new Span<ushort>(shorts), m_info.Frame, z, channel)) return false;
                    for (int p = 0; p < size; p++) values[p] = shorts[p];
                    return true;
                case PixelType.UInt32:
                    var ints = new uint[size];
                    if (!reader.Read<uint>(scaled, view, new Span<uint>(ints), m_info.Frame, z, channel)) return false;
                    for (int p = 0; p < size; p++) values[p] = ints[p];
                    return true;
                case PixelType.Float32:
                    return reader.Read<float>(scaled, view, new Span<float>(values), m_info.Frame, z, channel);
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// The magic wand's preview: the pixels of the viewed region whose depth (of the first hit of the scene, one
    /// byte per pixel, 0: none) lies within the tolerance of the seed's, connected to the seed.
    /// </summary>
    public class PreviewCreationJob : Job
    {
        public static readonly object Family = new object();

        private readonly byte[] m_depth;
        private readonly byte[] m_reference;
        private readonly ViewModelInfo m_info;
        private List<Geometry> m_geometries = new List<Geometry>();

        /// <param name="depth">The depth map the region grows over.</param>
        /// <param name="reference">The depth map the seed's depth is taken from.</param>
        public PreviewCreationJob(byte[] depth, byte[] reference, ViewModelInfo info)
        {
            m_depth = depth;
            m_reference = reference;
            m_info = info;
            Name = "Magic Wand Preview";
        }

        public override bool belongsTo(object family) => family == Family || base.belongsTo(family);

        public List<Geometry> getPolylineList() => m_geometries;

        public override JobResult run(IProgressMonitor monitor)
        {
            Rectangle view = m_info.CurrentView;
            int sx = m_info.Location.X - view.X, sy = m_info.Location.Y - view.Y;
            int size = view.Width * view.Height;
            if (m_depth == null || m_reference == null || size <= 0 || m_depth.Length < size || m_reference.Length < size
                || sx < 0 || sy < 0 || sx >= view.Width || sy >= view.Height)
                return JobResult.Failed;
            int seed = m_reference[sy * view.Width + sx];
            int tolerance = Math.Max(1, m_info.ToleranceThreshold);
            var planes = new[] { new byte[size] };
            if (!RegionGrowing.Grow((x, y, z) => { int d = m_depth[y * view.Width + x]; return d != 0 && Math.Abs(d - seed) <= tolerance; },
                view.Width, view.Height, 1, sx, sy, 0, planes))
                return JobResult.Failed;
            m_geometries = RegionGrowing.ToGeometries(planes, view, m_info.Plane);
            return JobResult.Success;
        }
    }
}
