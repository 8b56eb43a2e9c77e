/*
 * Keeps a TracePointOctree of trace nodes and edge supporting points for a TraceEditSession, and
 * answers nearest-point queries given in stack coordinates. Stack coordinates are scaled to world
 * space by the session pixel size on each axis. The octree box is the session scope widened by 5
 * pixels on every side and is fixed at construction. Callers add and remove points as the trace
 * changes. Removal builds a new reference that must equal the stored one by value, so the trace,
 * part and index must match those used when adding.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.edit.utils;
using calnera.objectstore.geometry;
using calnera.objectstore.utils;
using System.Collections.Generic;
using SharpDXV3 = SharpDX.Vector3;

namespace calnera.objectstore.edit.trace
{
    public class TraceLocationProvider
    {
        private TracePointOctree m_octree;
        private PixelSize m_pixelSize;

        internal TraceLocationProvider(TraceEditSession session)
        {
            m_pixelSize = session.Scope.PixelSize;
            var bounds = session.Scope.Bounds;
            var bounds2d = bounds.Bounds2D;
            // For example, with scope Left 10 and pixel size X 0.5, the box starts at X = (10 - 5)
            // * 0.5 = 2.5. The Z range runs from Z - 5 to Z + SizeZ + 5 slices.
            m_octree = new TracePointOctree(new SharpDXV3((float)((bounds2d.Left - 5) * m_pixelSize.X), (float)((bounds2d.Top - 5) * m_pixelSize.Y), (float)((bounds.Z - 5) * m_pixelSize.Z)), new SharpDXV3((float)((bounds2d.Right + 5) * m_pixelSize.X), (float)((bounds2d.Bottom + 5) * m_pixelSize.Y), (float)((bounds.Z + bounds.SizeZ + 5) * m_pixelSize.Z)));
        }

        internal void Add(TraceEditSupport trace, params TraceNode[] nodes)
        {
            foreach (var node in nodes)
            {
                m_octree.Add(new TracePointReference(trace, node));
            }
        }

        internal void Add(TraceEditSupport trace, TraceEdge edge, int? startIndex = null, int? endIndex = null)
        {
            // Both indices are inclusive, and without them the whole edge is covered. For example,
            // an edge with 4 supporting points and startIndex 2 adds indices 2 and 3.
            var start = startIndex ?? 0;
            var end = endIndex ?? (edge.SupportingPoints.Length - 1);

            for (int i = start; i <= end; i++)
            {
                m_octree.Add(new TracePointReference(trace, edge, i));
            }
        }

        internal void Add(TraceEditSupport trace, params TraceEdge[] edges)
        {
            foreach (var edge in edges)
            {
                this.Add(trace, edge);
            }
        }


        internal void Remove(TraceEditSupport trace, params TraceNode[] nodes)
        {
            foreach (var node in nodes)
            {
                m_octree.Remove(new TracePointReference(trace, node));
            }
        }

        internal void Remove(TraceEditSupport trace, TraceEdge edge, int? startIndex = null, int? endIndex = null)
        {
            var start = startIndex ?? 0;
            // This must use the same index range as the matching Add, or some points stay in the
            // octree.
            var end = endIndex ?? (edge.SupportingPoints.Length - 1);

            for (int i = start; i <= end; i++)
            {
                m_octree.Remove(new TracePointReference(trace, edge, i));
            }
        }

        internal void Remove(TraceEditSupport trace, params TraceEdge[] edges)
        {
            foreach (var edge in edges)
            {
                this.Remove(trace, edge);
            }
        }

        public TracePointReference FindPointInStackSpace(double x, double y, double z, float proximity, bool ignoreZ = false, TraceEditSupport trace = null)
        {
            // The search radius is scaled by the X pixel size only. For example, proximity 3 with
            // pixel size X 0.2 searches 0.6 world units on every axis, even when the Y and Z pixel
            // sizes differ.
            return m_octree.FindNearestInstance(new SharpDXV3((float)(x * m_pixelSize.X), (float)(y * m_pixelSize.Y), (float)(z * m_pixelSize.Z)), (float)(proximity * m_pixelSize.X), ignoreZ, trace);
        }

        public IEnumerable<TracePointReference> FindPointsInStackSpace(double x, double y, double z, float proximity, bool ignoreZ = false, TraceEditSupport trace = null)
        {
            // Returns every reference within the proximity, nearest first. The search is evaluated
            // when the result is enumerated.
            return m_octree.FindNearestInstances(new SharpDXV3((float)(x * m_pixelSize.X), (float)(y * m_pixelSize.Y), (float)(z * m_pixelSize.Z)), (float)(proximity * m_pixelSize.X), ignoreZ, trace);
        }
    }
}
