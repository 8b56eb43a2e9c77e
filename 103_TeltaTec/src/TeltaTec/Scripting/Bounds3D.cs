/*
 * Integer box whose corner coordinates are inclusive on each axis, giving per-axis sizes and an XY
 * rectangle.
 */
namespace TeltaTec.Scripting
{
    public struct Bounds3D
    {
        public int X1;
        public int X2;
        public int Y1;
        public int Y2;
        public int Z1;
        public int Z2;

        /// <summary>
        /// Inclusive bounds: X1=2 and X2=5 give SizeX 4.
        /// </summary>
        public int SizeX { get => X2 - X1 + 1; }
        public int SizeY { get => Y2 - Y1 + 1; }
        public int SizeZ { get => Z2 - Z1 + 1; }

        public System.Drawing.Rectangle ToRectangle() => new System.Drawing.Rectangle(X1, Y1, SizeX, SizeY);
    }
}
