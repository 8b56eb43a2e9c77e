/*
 * Border effects: None, four shadow variants, and raised or sunken edges.
 */
namespace Zenlelio.Micro.Graphics
{
	public enum BorderEffect
	{
		None = 0,
		Shadow1 = 1,
		Shadow2 = 2,
		Shadow3 = 3,
		Shadow4 = 4,
		EdgeRaised = 5,
		EdgeSunken = 6
	}
}
