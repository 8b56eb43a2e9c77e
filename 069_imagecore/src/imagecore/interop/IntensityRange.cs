/*
 * Minimum and maximum intensity pair, as returned by ScopeBasePtr.GetIntensityRange.
 */
namespace imagecore.interop
{
	public struct IntensityRange
	{
		public double RangeMin;
		public double RangeMax;
	}
}
