/*
 * Length units for scaling, Pixel (0) first, then metric and imperial units.
 */
namespace Zenlelio.Micro.Graphics
{
	public enum ScalingUnit
	{
		Pixel = 0,
		Meters = 1,
		Centimeters = 2,
		Millimeters = 3,
		Micrometers = 4,
		Nanometers = 5,
		Picometers = 6,
		Inches = 7,
		Mils = 8
	}
}
