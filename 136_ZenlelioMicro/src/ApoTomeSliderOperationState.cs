/*
 * Slider operation states with a gap: ApoTomeReady is 17, so range checks must not assume 0 to 3.
 */
namespace Zenlelio.Micro
{
	public enum ApoTomeSliderOperationState
	{
		FieldStop = 0,
		ApoTome = 1,
		Undefined = 2,
		Outside = 3,
		ApoTomeReady = 17
	}
}
