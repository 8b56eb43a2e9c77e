namespace calnera.ImageAbstraction
{
	public static class PixelSizeExtensions
	{
		/// <summary>
		/// The pixel size with every missing (zero, negative or NaN) edge set to one micrometer;
		/// a missing z takes x.
		/// </summary>
		public static PixelSize MakeValid(this PixelSize pixelSize)
		{
			double x = IsValid(pixelSize.X) ? pixelSize.X : 1;
			double y = IsValid(pixelSize.Y) ? pixelSize.Y : x;
			double z = IsValid(pixelSize.Z) ? pixelSize.Z : x;
			return new PixelSize(x, y, z, pixelSize.Unit == PhysicalUnit.Unknown ? PhysicalUnit.Micrometer : pixelSize.Unit);
		}

		private static bool IsValid(double v)
		{
			return v > 0 && !double.IsInfinity(v);
		}
	}
}
