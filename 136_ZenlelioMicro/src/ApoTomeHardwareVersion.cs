/*
 * ApoTome hardware generations numbered from zero, so AT1 is the default.
 */
namespace Zenlelio.Micro
{
	public enum ApoTomeHardwareVersion
	{
		AT1 = 0,
		AT2 = 1,
		AT3 = 2
	}
}
