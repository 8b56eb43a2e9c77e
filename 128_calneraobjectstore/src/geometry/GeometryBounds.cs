using System;

namespace calnera.objectstore.geometry
{
    /// <summary>
    /// Inclusive integer ranges of a geometry in X, Y and Z.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("X1={X1}, X2={X2}, Y1={Y1}, Y2={Y2}, Z1={Z1}, Z2={Z2}")]
    public class GeometryBounds
    {
        public int X1 { get; set; }
        public int X2 { get; set; }
        public int Y1 { get; set; }
        public int Y2 { get; set; }
        public int Z1 { get; set; }
        public int Z2 { get; set; }

        public int SizeX => X2 - X1 + 1;
        public int SizeY => Y2 - Y1 + 1;
        public int SizeZ => Z2 - Z1 + 1;

        public bool IsEmpty => SizeX <= 0 || SizeY <= 0 || SizeZ <= 0;

        public Bounds2D Bounds2D => new Bounds2D(X1, Y1, X2, Y2);

        public GeometryBounds Copy() => (GeometryBounds)MemberwiseClone();

        public void Union(GeometryBounds other)
        {
            if (other == null)
                return;
            X1 = Math.Min(X1, other.X1);
            X2 = Math.Max(X2, other.X2);
            Y1 = Math.Min(Y1, other.Y1);
            Y2 = Math.Max(Y2, other.Y2);
            Z1 = Math.Min(Z1, other.Z1);
            Z2 = Math.Max(Z2, other.Z2);
        }

        public void Offset(int dx, int dy, int dz)
        {
            X1 += dx;
            X2 += dx;
            Y1 += dy;
            Y2 += dy;
            Z1 += dz;
            Z2 += dz;
        }

        public bool Contains(int x, int y, int z) =>
            x >= X1 && x <= X2 && y >= Y1 && y <= Y2 && z >= Z1 && z <= Z2;

        /// <summary>
        /// Gives the overlap of a and b; false when they do not overlap.
        /// </summary>
        public static bool Intersects(GeometryBounds a, GeometryBounds b, out GeometryBounds intersection)
        {
            intersection = new GeometryBounds
            {
                X1 = Math.Max(a.X1, b.X1),
                X2 = Math.Min(a.X2, b.X2),
                Y1 = Math.Max(a.Y1, b.Y1),
                Y2 = Math.Min(a.Y2, b.Y2),
                Z1 = Math.Max(a.Z1, b.Z1),
                Z2 = Math.Min(a.Z2, b.Z2),
            };
            return !intersection.IsEmpty;
        }
    }
}
