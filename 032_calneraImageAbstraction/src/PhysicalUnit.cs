namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Unit codes of PixelSize.Unit.
	/// </summary>
	public static class PhysicalUnit
	{
		public const int Unknown = 0;
		public const int Micrometer = 1;
	}
}
