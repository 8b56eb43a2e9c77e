/*
 * Trace primitive shapes numbered 0 to 4; CONE, being 0, is the default.
 */
namespace calnera.eveviewer.geometry.Objects.Geometry
{
	internal enum TraceGeometryType
	{
		CONE = 0,
		CAP = 1,
		POINT = 2,
		LINE = 3,
		SPHERE = 4,
	}
}
