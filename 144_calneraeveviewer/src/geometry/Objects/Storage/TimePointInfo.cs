/*
 * Object count at a single time point T1, one row in the cache statistics.
 */
namespace calnera.eveviewer.geometry.Objects.Storage
{
	internal struct TimePointInfo
	{
		public int T1;
		public int ObjectCount;
	}
}
