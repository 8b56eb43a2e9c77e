/*
 * How values between key frames are interpolated; display names are localized.
 */
using global::Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Graphics.Animation
{
	[global::Zenlelio.Micro.Reflection.LocalizedEnumAttribute()]
	public enum KeyFrameInterpolationMode
	{
		Constant = 0,
		Linear = 1,
		Spline = 2
	}
}
