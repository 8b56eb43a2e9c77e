/*
 * Known SIS format versions; the only one is SIS_3, with value 3.
 */
namespace imagecore.interop
{
	public enum SisVersion
	{
		SIS_3 = 3
	}
}
