/*
 * Three geometry kinds numbered 0 to 2; ANNOTATION, being 0, is the default.
 */
namespace calnera.eveviewer.geometry
{
	public enum GeometryType
	{
		ANNOTATION = 0,
		SURFACE = 1,
		OBJECT = 2,
	}
}
