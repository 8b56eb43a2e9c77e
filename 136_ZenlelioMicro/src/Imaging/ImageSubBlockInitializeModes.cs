using global::System;

namespace Zenlelio.Micro.Imaging
{
	/// <summary>
	/// Sub-block init flags; AllExceptMask is Bounds|Metadata|Pixels, and All adds Mask.
	/// </summary>
	[Flags]
	public enum ImageSubBlockInitializeModes
	{
		None = 0x0,
		Bounds = 0x1,
		Metadata = 0x2,
		Pixels = 0x4,
		AllExceptMask = 0x7,
		All = 0x27,
		Mask = 0x20
	}
}
