namespace imagecore.interop
{
	/// <summary>
	/// Decides how channel colours combine into one RGB pixel.
	/// </summary>
	public enum RgbMergeMode
	{
		Maximum,
		Additive
	}
}
