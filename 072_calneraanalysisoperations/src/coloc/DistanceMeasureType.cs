/*
 * Enumerates six distance-measure kinds with explicit values 0 to 5.
 */
namespace calnera.analysisoperations.coloc
{
	public enum DistanceMeasureType
	{
		Centroid = 0,

		GeometricCentroid = 1,

		BBox = 2,

		Object = 3,

		Intersects = 4,

		Contains = 5,
	}
}
