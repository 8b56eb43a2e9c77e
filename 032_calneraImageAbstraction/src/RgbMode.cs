namespace calnera.ImageAbstraction
{
	/// <summary>
	/// RGB modes when reading RGB from a gray C-image.
	/// B=C2, G=C1, R=C0
	/// </summary>
	public enum RgbMode
	{
		/// <summary>
		/// RGB from 3 gray channels (CH0=B,CH1=G,CH2=R).
		/// </summary>
		ARGB = 1,
		/// <summary>
		/// The channels mapped onto the colour axes by their settings, written A, R, G, B.
		/// </summary>
		Xyz = ARGB,
		/// <summary>
		/// RGB/ARGB from 3 gray channels (CH0=B,CH1=G,CH2=R) but packed differently.
		/// </summary>
		BGRA = 1 << 1,
		/// <summary>
		/// 32 bit RGB bitmaps, laid out as BGRA in memory.
		/// </summary>
		RGB = BGRA,
		/// <summary>
		/// RGB/ARGB from 3 gray channels (CH0=R,CH1=G,CH2=B) but packed differently.
		/// </summary>
		RGBA = 1 << 2,
		/// <summary>
		/// The channels mixed as hue, saturation and lightness.
		/// </summary>
		Hsl = 1 << 3,
		/// <summary>
		/// Maximum alpha/B/G/R from all 4 channels.
		/// </summary>
		ALPHA_MAX_INTENSITY = 1 << 10,
		Mip = ALPHA_MAX_INTENSITY, // the 4D viewer's (144) name: alpha is the maximum intensity
		Gray = BGRA, // the SAM draw tool's (109) name: the visible channels composed into BGRA pixels, whose third byte its encoder reads as red (SamUtil)
	}
}
