/*
 * Plain pairs of integer bounds on the X, Y, Z and T axes, with no derived sizes.
 */
namespace TeltaTec.Scripting
{
    public struct Bounds4D
    {
        public int X1;
        public int X2;
        public int Y1;
        public int Y2;
        public int Z1;
        public int Z2;
        public int T1;
        public int T2;
    }
}
