/*
 * Names the three axis pairs XY, XZ and YZ, numbered 0 to 2.
 */
namespace calnera.eveviewer
{
	public enum ClippingPlaneDimension
	{
		XY = 0,
		XZ = 1,
		YZ = 2,
	}
}
