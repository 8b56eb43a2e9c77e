using SharpDX;

namespace calnera.eve.meshing
{
    /// <summary>A mesh vertex: its position and its normal. A value type, so arrays of it are edited in place.</summary>
    public struct Vertex
    {
        public Vector3 Position;
        public Vector3 Normal;

        public Vertex(Vector3 position, Vector3 normal)
        {
            Position = position;
            Normal = normal;
        }
    }
}
