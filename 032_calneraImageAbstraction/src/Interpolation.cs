namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Interpolation methods and downsampling levels.
	/// </summary>
	public enum Interpolation
	{
		Nearest = 0,
		NearestNeighbor = Nearest,
		None = Nearest,
		Bilinear = 1,
		Bicubic = 2,
		Lanczos = 4,
		Lanczos3 = Lanczos, // the SAM draw tool's (109) name: Lanczos of three lobes, the one there is
		/// <summary>
		/// Downsampling levels are separate bits from the interpolation methods at the low values.
		/// </summary>
		Level0 = 1 << 9,
		Level1 = 1 << 10,
		Level2 = 1 << 11,
		Level3 = 1 << 12,
	}
}
