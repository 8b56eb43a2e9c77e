/*
 * Wraps a root OctreeNode and turns its box-based candidate lists into results filtered by
 * distance and ordered nearest first. Threshold and MaxDepth are static settings that every node
 * reads when deciding whether to split. Queries take world coordinates. With ignoreZ, only X and Y
 * count, both in the box test and in the distance. An optional edit support limits results to the
 * points of that edit support.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.commands;
using calnera.objectstore.edit.utils;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.utils;
using SharpDX;
using System.Collections.Generic;
using System.Linq;
using SharpDXV3 = SharpDX.Vector3;

namespace calnera.objectstore.edit.trace
{
    internal class TracePointOctree
    {
        /// <summary>
        /// Both are static and not readonly, so a change affects every tree, including splits in
        /// trees that already exist.
        /// </summary>
        internal static int Threshold = 5;
        internal static int MaxDepth = 6;

        private OctreeNode head;

        public TracePointOctree(SharpDXV3 min, SharpDXV3 max)
        {
            this.head = new OctreeNode(min, max, 0);
            // The root needs its eight children before the first Add, because AddPoint indexes
            // subNodes directly.
            this.head.InitSubnodes();
        }

        public void Add(TracePointReference point)
        {
            head.AddPoint(point);
        }

        internal void Remove(TracePointReference point)
        {
            // The boolean result is dropped, so removing a point that is not in the tree does
            // nothing.
            head.RemovePoint(point);
        }

        internal void Clear()
        {
            head.Clear();
        }

        public TracePointReference FindNearestInstance(SharpDXV3 point, float maxDistance, bool ignoreZ, TraceEditSupport editSupport = null)
        {
            // Returns null when no point lies within maxDistance. Points at equal distance keep
            // their Neighbors order, because OrderBy is stable.
            return FindNearestInstances(point, maxDistance, ignoreZ, editSupport).FirstOrDefault();
        }

        public IEnumerable<TracePointReference> FindNearestInstances(SharpDXV3 point, float maxDistance, bool ignoreZ, TraceEditSupport editSupport = null)
        {
            var points = head.Neighbors(point, maxDistance, ignoreZ) ?? Enumerable.Empty<TracePointReference>();

            if (ignoreZ)
            {
                if (editSupport != null)
                {
                    // The query is deferred, so the tree is walked when the result is enumerated,
                    // not when this method returns. The cast to Vector2 keeps only X and Y.
                    return points.Where(fpoint => fpoint.EditSupport == editSupport && SharpDX.Vector2.Distance((SharpDX.Vector2)fpoint.PositionInWorldSpace, (SharpDX.Vector2)point) <= maxDistance)
                                 .OrderBy(fpoint => SharpDX.Vector2.Distance((SharpDX.Vector2)fpoint.PositionInWorldSpace, (SharpDX.Vector2)point));
                }
                else
                {
                    return points.Where(fpoint => SharpDX.Vector2.Distance((SharpDX.Vector2)fpoint.PositionInWorldSpace, (SharpDX.Vector2)point) <= maxDistance)
                                 .OrderBy(fpoint => SharpDX.Vector2.Distance((SharpDX.Vector2)fpoint.PositionInWorldSpace, (SharpDX.Vector2)point));
                }

            }
            else
            {
                if (editSupport != null)
                {
                    return points.Where(fpoint => fpoint.EditSupport == editSupport && SharpDX.Vector3.Distance(fpoint.PositionInWorldSpace, point) <= maxDistance)
                        .OrderBy(fpoint => SharpDX.Vector3.Distance(fpoint.PositionInWorldSpace, point));
                }
                else
                {
                    return points.Where(fpoint => SharpDX.Vector3.Distance(fpoint.PositionInWorldSpace, point) <= maxDistance)
                        .OrderBy(fpoint => SharpDX.Vector3.Distance(fpoint.PositionInWorldSpace, point));
                }
            }
        }
    }
}
