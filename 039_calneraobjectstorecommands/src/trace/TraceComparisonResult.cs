/*
 * Plain holder of two volumes and the volume of their intersection.
 */
namespace calnera.objectstore.commands.trace
{
	public class TraceComparisonResult
	{
		public long Volume1;
		public long Volume2;
		public long VolumeIntersection;
	}
}
