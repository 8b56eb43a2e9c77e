/*
 * Object count for the time span T1 to T2, used for tracks in the cache statistics.
 */
namespace calnera.eveviewer.geometry.Objects.Storage
{
	internal struct TimeRangeInfo
	{
		public int T1;
		public int T2;
		public int ObjectCount;
	}
}
