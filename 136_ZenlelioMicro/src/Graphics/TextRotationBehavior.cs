/*
 * How text rotates: with the screen, with the element, or not at all.
 */
namespace Zenlelio.Micro.Graphics
{
	public enum TextRotationBehavior
	{
		ScreenAligned = 0,
		ElementAligned = 1,
		None = 2
	}
}
