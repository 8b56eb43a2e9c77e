/*
 * Illumination kinds, None (0) as default, including preview variants.
 */
namespace Zenlelio.Micro
{
	public enum IlluminationType
	{
		None = 0,
		Reflected = 1,
		Transmitted = 2,
		Fluorescence = 3,
		PreviewReflected = 4,
		PreviewTransmitted = 5
	}
}
