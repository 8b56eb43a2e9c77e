/*
 * Plain mutable three-component integer vector that holds voxel positions, search spaces and block
 * sizes for native calls.
 */
namespace calnera.ipl
{
    public struct Int3
    {
        public int X;
        public int Y;
        public int Z;

        public Int3(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
