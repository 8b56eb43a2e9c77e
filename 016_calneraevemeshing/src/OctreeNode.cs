/*
 * Nodes of an octree over an integer voxel grid, each covering a cube of Size voxels whose minimum
 * corner is Offset. Expand splits a node into eight half-size children that point back to it,
 * Collapse drops them again, and Data on a childless node marks it as a contour leaf.
 */
using SharpDX;

namespace calnera.eve.meshing
{
    internal class OctreeNode
    {
        /// <summary>
        /// Child index bits pick the half along each axis: bit 2 is x, bit 1 is y, bit 0 is z, so
        /// child 5 (binary 101) sits at (1,0,1).
        /// </summary>
        private static readonly Int3[] CHILD_OFFSETS = {
            new Int3(0, 0, 0),
            new Int3(0, 0, 1),
            new Int3(0, 1, 0),
            new Int3(0, 1, 1),
            new Int3(1, 0, 0),
            new Int3(1, 0, 1),
            new Int3(1, 1, 0),
            new Int3(1, 1, 1),
        };

        /// <summary>
        /// Twelve cube edges as pairs of child indices; the first four pairs differ by 4 (along x),
        /// the next four by 2 (along y), the last four by 1 (along z).
        /// </summary>
        private static readonly int[,] EDGE_MAP =
        {
            { 0, 4 },
            { 1, 5 },
            { 2, 6 },
            { 3, 7 },

            { 0, 2 },
            { 1, 3 },
            { 4, 6 },
            { 5, 7 },

            { 0, 1 },
            { 2, 3 },
            { 4, 5 },
            { 6, 7 },
        };

        private const int MaxCrossing = 6;

        public OctreeNode(OctreeNode parent, Int3 offset, int size)
        {
            Parent = parent;
            Offset = offset;
            Size = size;
        }

        public bool IsRoot => Parent == null;
        public bool IsLeaf => Childs == null;
        public bool IsContourLeaf => Childs == null && Data != null;

        public bool CanCollapse
        {
            get
            {
                bool canCollapse = Childs != null;
                // True only when the child array exists and all eight slots have been cleared by
                // Collapse(int); a node with no child array reports false.
                for (int i = 0; i < 8 & canCollapse; canCollapse &= Childs[i] == null, i++) { }
                return canCollapse;
            }
        }

        public OctreeNode Parent { get; private set; }
        public Int3 Offset { get; private set; }
        public int Size { get; private set; }
        public OctreeNodeData Data { get; set; }
        public OctreeNode[] Childs { get; private set; }

        /// <summary>
        /// Generate eight children, each a size/2 cube.
        /// </summary>
        /// 
        public void Expand()
        {
            if (Childs == null)
                Childs = new OctreeNode[8];

            // Size 8 gives children of size 4 placed at Offset plus 0 or 4 on each axis.
            int sizeHalf = Size >> 1;
            for (int i = 0; i < 8; i++)
            {
                Childs[i] = new OctreeNode(this, Offset + CHILD_OFFSETS[i] * sizeHalf, sizeHalf);
            }
        }

        public BoundingBox GetBounds(Vector3 boundsOffset, Vector3 voxelSize)
        {
            // Offset and Size count voxels; e.g. Offset (4,0,0), Size 4 and voxelSize 0.5 span x
            // from boundsOffset.X + 2 to + 4.
            Vector3 min = boundsOffset + (Vector3)Offset * voxelSize;
            Vector3 max = min + Size * voxelSize;
            return new BoundingBox(min, max);
        }

        public void Collapse()
        {
            Childs = null;
        }

        public void Collapse(int i)
        {
            Childs[i] = null;
        }
    }
}
