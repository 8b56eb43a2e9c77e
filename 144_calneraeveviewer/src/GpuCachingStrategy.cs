/*
 * Lists four GPU caching choices as 0 to 3; None, being 0, is the enum's default value.
 */
namespace calnera.eveviewer
{
	public enum GpuCachingStrategy
	{
		None = 0,
		UseablePhysical = 1,
		VideoMemory = 2,
		FullPhysical = 3,
	}
}
