/*
 * Automatic display mapping by best fit (0) or min-max (1).
 */
namespace Zenlelio.Micro.Imaging
{
	public enum AutoMappingMode
	{
		BestFit = 0,
		MinMax = 1
	}
}
