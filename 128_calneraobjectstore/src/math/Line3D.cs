/*
 * Represents a 3D line as a start Point and a direction Vector; the two-point constructor builds
 * Vector from p1 and p2, as Algebra uses for its projection.
 */
namespace calnera.objectstore.math
{
    public struct Line3D
    {
        public Point3D Point;
        public Vector3D Vector;

        public Line3D(Point3D p, Vector3D v)
        {
            Point = p;
            Vector = v;
        }

        public Line3D(Point3D p1, Point3D p2)
        {
            Point = p1;
            Vector = new Vector3D(p1, p2);
        }

        public override string ToString()
        {
            return $"Line3D(P={Point}, V={Vector})";
        }
    }
}
