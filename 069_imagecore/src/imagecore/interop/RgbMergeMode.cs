namespace imagecore.interop
{
	/// <summary>
	/// Decides how channel colours combine into one RGB pixel.
	/// </summary>
	public enum RgbMergeMode
	{
		Maximum,
		Additive,
		Screen = Maximum, Sum = Additive, Rgb = Additive, Hsv = Maximum // the names of the remote API (067)
	}
}
