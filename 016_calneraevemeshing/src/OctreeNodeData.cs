using SharpDX;

namespace calnera.eve.meshing
{
    /// <summary>
    /// The vertex a contour leaf of the octree carries: its index in the mesh, the cell's corner
    /// signs (bit k set when corner k lies above the iso level), the vertex position and normal,
    /// and the QEF it was solved from, which a collapse of the parent sums up.
    /// </summary>
    internal class OctreeNodeData
    {
        public int Index { get; set; } = -1;
        public int MCCase { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 N { get; set; }
        public QEFSolver.Data Qef { get; set; }
    }
}
