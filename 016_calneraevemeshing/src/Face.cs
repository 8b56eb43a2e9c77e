namespace calnera.eve.meshing
{
    /// <summary>A triangle of a mesh, by the indices of its three vertices in winding order.</summary>
    public struct Face
    {
        public int V0;
        public int V1;
        public int V2;

        public Face(int v0, int v1, int v2)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
        }
    }
}
