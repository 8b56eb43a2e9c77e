/*
 * Holds segmentation operation ids as constants. PROPERTY_OPERATION_IDS repeats their three values
 * and adds three more ids from the volume and voxel namespaces.
 */
namespace calnera.analysis.segmentation
{
	public static class RegionGrowingOperationIdentifiers
	{
		public const string SIMPLE_WATERSHED_ID = "calnera.analysis.segmentation.SimpleWatershed";

		public const string REGION_GROWING_SEGMENTATION_ID = "calnera.analysis.segmentation.RegionGrowing";

		public const string SEEDED_REGION_GROWING_SEGMENTATION_ID = "calnera.analysis.segmentation.SeededRegionGrowing";

		/// <summary>
		/// The ids are written out literally rather than through the constants, so a changed
		/// constant must be changed here as well.
		/// </summary>
		public static readonly string[] PROPERTY_OPERATION_IDS = new string[6] { "calnera.analysis.segmentation.SimpleWatershed", "calnera.analysis.segmentation.RegionGrowing", "calnera.analysis.segmentation.SeededRegionGrowing", "calnera.analysis.volume.ObjectSplit", "calnera.analysis.volume.ObjectMath", "calnera.analysis.voxel.RestrictedDistanceMap" };
	}
}
