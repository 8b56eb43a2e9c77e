using System.Diagnostics;

namespace calnera.objectstore.geometry
{
    /// <summary>
    /// A pixel position in a plane; geometry blobs store it as two Int32 values.
    /// </summary>
    [DebuggerDisplay("X={X}, Y={Y}")]
    public struct Point2D
    {
        public int X;
        public int Y;

        public Point2D(int x, int y)
        {
            X = x;
            Y = y;
        }

        public Point2D(double x, double y) : this((int)System.Math.Round(x), (int)System.Math.Round(y)) { } // the 4D viewer's (144) drop tool gives sub-pixel contours

        public static bool operator ==(Point2D left, Point2D right) => left.X == right.X && left.Y == right.Y;

        public static bool operator !=(Point2D left, Point2D right) => !(left == right);

        public static implicit operator System.Drawing.Point(Point2D p) => new System.Drawing.Point(p.X, p.Y); // the viewer figures (026, 109) draw pixel positions
        public static implicit operator Point2D(System.Drawing.Point p) => new Point2D(p.X, p.Y);

        public override bool Equals(object obj) => obj is Point2D p && p == this;

        public override int GetHashCode() => X * 397 ^ Y;
    }

    /// <summary>
    /// A voxel position; geometry blobs store it as three Int32 values.
    /// </summary>
    [DebuggerDisplay("X={X}, Y={Y}, Z={Z}")]
    public struct Point3D
    {
        public int X;
        public int Y;
        public int Z;

        public Point3D(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static bool operator ==(Point3D left, Point3D right) => left.X == right.X && left.Y == right.Y && left.Z == right.Z;

        public static bool operator !=(Point3D left, Point3D right) => !(left == right);

        public override bool Equals(object obj) => obj is Point3D p && p == this;

        public override int GetHashCode() => (X * 397 ^ Y) * 397 ^ Z;
    }

    /// <summary>
    /// A sub-pixel offset inside a voxel.
    /// </summary>
    [DebuggerDisplay("X={X}, Y={Y}, Z={Z}")]
    public struct Point3DF
    {
        public float X;
        public float Y;
        public float Z;

        public Point3DF(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    [DebuggerDisplay("X={X}, Y={Y}, Z={Z}")]
    public struct Point3DD
    {
        public double X;
        public double Y;
        public double Z;

        public Point3DD(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
