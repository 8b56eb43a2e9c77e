/*
 * A node of a spatial tree over trace points in world space. Each node splits its box at its
 * center into eight child boxes. While a child is a leaf, the points that fall into it are kept in
 * this node's octants list for that child. Once that list grows past TracePointOctree.Threshold,
 * the child is rebuilt as an inner node, unless this node's depth has reached
 * TracePointOctree.MaxDepth. Neighbors only descends into children whose box comes within the
 * search distance, and Clear resets the node to eight empty leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using SharpDXV3 = SharpDX.Vector3;

namespace calnera.objectstore.edit.trace
{
    internal class OctreeNode
    {
        private readonly SharpDXV3 min;

        private readonly SharpDXV3 center;

        private readonly SharpDXV3 max;

        private BoundingBox nodeBox;

        private readonly int depth;

        private OctreeNode[] subNodes;

        /// <summary>
        /// octants[i] holds the points of child i while that child is a leaf. A leaf node itself
        /// never stores points, because AddPoint is only called on inner children.
        /// </summary>
        private readonly List<TracePointReference>[] octants;

        /// <summary>
        /// Counts the AddPoint calls that reached this node minus the successful removals below it.
        /// </summary>
        internal int count;

        public OctreeNode(SharpDXV3 min, SharpDXV3 max, int depth)
        {
            this.min = min;
            this.max = max;
            // The center is the midpoint of the box; for example, min (0,0,0) and max (10,4,2)
            // give a center of (5,2,1).
            this.center = min + (max - min) / 2f;
            this.nodeBox = new BoundingBox(min, max);
            this.octants = new List<TracePointReference>[8];

            for (int i = 0; i < 8; i++)
            {
                this.octants[i] = new List<TracePointReference>();
            }

            this.depth = depth;
            this.count = 0;
        }

        public OctreeNode(SharpDXV3 min, SharpDXV3 max, IEnumerable<TracePointReference> points, int depth)
            : this(min, max, depth)
        {
            // With no points the node stays a leaf with no children. Only a non-empty set creates
            // the eight children and inserts into them.
            if (points.Count() == 0)
            {
                return;
            }

            InitSubnodes();

            foreach (var p in points)
            {
                AddPoint(p);
            }
        }

        internal void InitSubnodes()
        {
            this.subNodes = new OctreeNode[8];
            // In the child index, bit 4 selects the upper X half, bit 2 the upper Y half and bit 1
            // the upper Z half. For example, index 5 spans center to max in X and Z, and min to
            // center in Y.
            this.subNodes[0] = new OctreeNode(new SharpDXV3(min.X, min.Y, min.Z), new SharpDXV3(center.X, center.Y, center.Z), this.depth + 1);
            this.subNodes[1] = new OctreeNode(new SharpDXV3(min.X, min.Y, center.Z), new SharpDXV3(center.X, center.Y, max.Z), this.depth + 1);
            this.subNodes[2] = new OctreeNode(new SharpDXV3(min.X, center.Y, min.Z), new SharpDXV3(center.X, max.Y, center.Z), this.depth + 1);
            this.subNodes[3] = new OctreeNode(new SharpDXV3(min.X, center.Y, center.Z), new SharpDXV3(center.X, max.Y, max.Z), this.depth + 1);
            this.subNodes[4] = new OctreeNode(new SharpDXV3(center.X, min.Y, min.Z), new SharpDXV3(max.X, center.Y, center.Z), this.depth + 1);
            this.subNodes[5] = new OctreeNode(new SharpDXV3(center.X, min.Y, center.Z), new SharpDXV3(max.X, center.Y, max.Z), this.depth + 1);
            this.subNodes[6] = new OctreeNode(new SharpDXV3(center.X, center.Y, min.Z), new SharpDXV3(max.X, max.Y, center.Z), this.depth + 1);
            this.subNodes[7] = new OctreeNode(new SharpDXV3(center.X, center.Y, center.Z), new SharpDXV3(max.X, max.Y, max.Z), this.depth + 1);
        }

        internal void AddPoint(TracePointReference point)
        {
            count++;
            for (int i = 0; i < 8; i++)
            {
                var subnode = this.subNodes[i];
                // SharpDX containment is inclusive, so a point lying on a split plane goes to the
                // first matching child in index order, and the loop then breaks.
                if (subnode.nodeBox.Contains(point.PositionInWorldSpace) == ContainmentType.Contains)
                {
                    if (subnode.subNodes == null)
                    {
                        this.octants[i].Add(point);
                        // With Threshold 5, the sixth point in one leaf octant makes the list 6
                        // long. The leaf is then rebuilt as an inner node holding all six, but
                        // only while this node's depth is below MaxDepth.
                        if (this.octants[i].Count <= TracePointOctree.Threshold || this.depth >= TracePointOctree.MaxDepth)
                        {
                            break;
                        }
                        // The new node reads the points from octants[i] while it is being
                        // constructed, so the list may only be cleared after this line.
                        this.subNodes[i] = new OctreeNode(this.subNodes[i].min, this.subNodes[i].max, this.octants[i], this.depth + 1);
                        this.octants[i].Clear();
                        break;
                    }
                    // For an inner child the point is passed down, and that child does the same
                    // routing one level deeper.
                    subnode.AddPoint(point);

                    break;
                }
            }
        }

        internal bool RemovePoint(TracePointReference point)
        {
            for (int i = 0; i < 8; i++)
            {
                var subnode = this.subNodes[i];
                if (subnode.nodeBox.Contains(point.PositionInWorldSpace) == ContainmentType.Contains)
                {
                    if (subnode.subNodes == null)
                    {
                        // Remove relies on the value equality of the record, so a freshly built
                        // reference with the same fields matches the stored one. On a miss, the
                        // loop goes on with the later children.
                        if (this.octants[i].Remove(point))
                        {
                            count--;
                            return true;
                        }
                    }
                    else
                    {
                        // For an inner child the result is returned directly. Removal never merges
                        // children back, so an emptied inner node stays in place.
                        bool removed = subnode.RemovePoint(point);
                        if (removed)
                        {
                            count--;
                        }
                        return removed;
                    }
                }
            }

            return false;
        }

        internal IEnumerable<TracePointReference> Neighbors(SharpDXV3 point, float distance, bool ignoreZ)
        {
            for (int i = 0; i < 8; i++)
            {
                var subnode = this.subNodes[i];
                // This is only a box test, so the points yielded are candidates. Callers still
                // filter them by true distance.
                if (Contains(subnode.nodeBox, point, distance, ignoreZ))
                {
                    if (subnode.subNodes == null)
                    {
                        foreach (var fPoint in this.octants[i])
                        {
                            yield return fPoint;
                        }
                    }
                    else
                    {
                        foreach (var q in subnode.Neighbors(point, distance, ignoreZ))
                        {
                            yield return q;
                        }
                    }
                }
            }
        }

        internal bool Contains(SharpDXV3 point)
        {
            return nodeBox.Contains(point) == ContainmentType.Contains;
        }

        internal static bool Contains(BoundingBox box, SharpDXV3 point, float distance, bool ignoreZ)
        {
            // The box is widened by distance on each axis, as a box rather than a sphere. For
            // example, X 10 with distance 2 reaches 12, so a box starting at X 11 passes.
            if (point.X + distance < box.Minimum.X)
                return false;
            if (point.X - distance > box.Maximum.X)
                return false;
            if (point.Y + distance < box.Minimum.Y)
                return false;
            if (point.Y - distance > box.Maximum.Y)
                return false;

            if (!ignoreZ)
            {
                if (point.Z + distance < box.Minimum.Z)
                    return false;
                if (point.Z - distance > box.Maximum.Z)
                    return false;
            }

            return true;
        }

        internal void Clear()
        {
            // Dropping subNodes discards the whole subtree, and InitSubnodes then recreates eight
            // empty leaves at the current depth.
            this.subNodes = null;
            for (int i = 0; i < 8; i++)
            {
                this.octants[i].Clear();
            }
            this.count = 0;

            this.InitSubnodes();
        }
    }
}
