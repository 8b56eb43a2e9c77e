/*
 * Builds one set of shared template shapes once, in the constructor: a sphere, a unit line box, a
 * point, a filled cube and the four-vertex Hexahedron. Callers can then wrap these templates in
 * instances instead of building the meshes again.
 */
using calnera.eve;

namespace calnera.eveviewer.geometry.Objects.Geometry
{
    internal class GeometrySet
    {
        #region Properties

        public GeometricObject Sphere { get; private set; }
        public GeometricObject Cube { get; private set; }
        public GeometricObject Hexahedron { get; private set; }
        public GeometricObject BoundingBox { get; private set; }
        public GeometricObject Point { get; private set; }

        #endregion

        #region Constructor

        public GeometrySet()
        {
            // A radius of 0.5 gives a unit diameter, the same -0.5..0.5 extent as the cube and the
            // box built below.
            Sphere = GeometryProvider.ProvideSphere(0.5f, 18, 9, false);
            BoundingBox = ObjectGeometryBuilder.ProvideUnitBox();
            Point = ObjectGeometryBuilder.ProvidePoint();
            Cube = ObjectGeometryBuilder.ProvideCube();
            Hexahedron = ObjectGeometryBuilder.ProvideHexahedron();
        }

        #endregion
    }
}
