/*
 * An axis-aligned box with X, Y, Z as the low corner and X2, Y2, Z2 as the high one. Contains
 * tests both ends inclusively. In each corner name the digits pick low (0) or high (1) for X, Y
 * and Z in that order.
 */
namespace calnera.objectstore.math
{
    public struct Volume3D
    {
        public float X, Y, Z, X2, Y2, Z2;

        public bool Contains(Point3D p) => p.X >= X && p.X <= X2 &&
                                           p.Y >= Y && p.Y <= Y2 &&
                                           p.Z >= Z && p.Z <= Z2;

        public Point3D P000 => new(X, Y, Z);
        public Point3D P001 => new(X, Y, Z2);
        public Point3D P010 => new(X, Y2, Z);
        public Point3D P011 => new(X, Y2, Z2);
        public Point3D P100 => new(X2, Y, Z);
        public Point3D P101 => new(X2, Y, Z2);
        public Point3D P110 => new(X2, Y2, Z);
        public Point3D P111 => new(X2, Y2, Z2);

        /// <summary>
        /// Each face plane passes through one of its corners and has a normal that points into the
        /// box.
        /// </summary>
        public Plane3D Front => new(new Point3D(X, Y, Z), new Vector3D(0, 1, 0));
        public Plane3D Back => new(new Point3D(X, Y2, Z), new Vector3D(0, -1, 0));
        public Plane3D Left => new(new Point3D(X, Y, Z), new Vector3D(1, 0, 0));
        public Plane3D Right => new(new Point3D(X2, Y, Z), new Vector3D(-1, 0, 0));
        public Plane3D Bottom => new(new Point3D(X, Y, Z), new Vector3D(0, 0, 1));
        public Plane3D Top => new(new Point3D(X, Y, Z2), new Vector3D(0, 0, -1));
    }
}
