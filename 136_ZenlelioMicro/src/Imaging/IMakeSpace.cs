/*
 * Memory user that reports its usage and frees space at a level.
 */
namespace Zenlelio.Micro.Imaging
{
	public interface IMakeSpace
	{
		long PhysicalMemoryUsageBytes { get; }

		long? MakeSpace(int level);
	}
}
