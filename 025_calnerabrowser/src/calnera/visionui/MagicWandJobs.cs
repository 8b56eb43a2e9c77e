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
    /// The magic wand's preview: the pixels of the viewed region whose depth (of the first hit of the scene, one
    /// byte per pixel, 0: none) lies within the tolerance of the seed's, connected to the seed.
    /// </summary>
    public partial class PreviewCreationJob
    {
        private readonly byte[] m_depth;
        private readonly byte[] m_reference;

        /// <param name="depth">The depth map the region grows over.</param>
        /// <param name="reference">The depth map the seed's depth is taken from.</param>
        public PreviewCreationJob(byte[] depth, byte[] reference, ViewModelInfo info)
            : base(null, info)
        {
            m_depth = depth;
            m_reference = reference;
            Name = "Magic Wand Preview";
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            if (m_depth == null && m_reference == null)
                return base.run(monitor);
            ViewModelInfo m_info = Info;
            Rectangle view = m_info.CurrentView;
            int sx = m_info.Location.X - view.X, sy = m_info.Location.Y - view.Y;
            int size = view.Width * view.Height;
            if (m_depth == null || m_reference == null || size <= 0 || m_depth.Length < size || m_reference.Length < size
                || sx < 0 || sy < 0 || sx >= view.Width || sy >= view.Height)
                return JobResult.Failed;
            int seed = m_reference[sy * view.Width + sx];
            int tolerance = Math.Max(1, (int)m_info.ToleranceThreshold);
            var planes = new[] { new byte[size] };
            if (!RegionGrowing.Grow((x, y, z) => { int d = m_depth[y * view.Width + x]; return d != 0 && Math.Abs(d - seed) <= tolerance; },
                view.Width, view.Height, 1, sx, sy, 0, planes))
                return JobResult.Failed;
            m_polylines = RegionGrowing.ToGeometries(planes, view, m_info.Plane);
            return JobResult.Success;
        }
    }
}
