namespace calnera.ImageAbstraction
{
	/// <summary>
	/// The type information of each pixel type; one shared instance per type.
	/// </summary>
	public static class PixelTypeExtensions
	{
		private static readonly IPixelTypeInformation UInt8 = new UInt8Information();
		private static readonly IPixelTypeInformation UInt16 = new UInt16Information();
		private static readonly IPixelTypeInformation UInt32 = new UInt32Information();
		private static readonly IPixelTypeInformation Float32 = new Float32Information();
		private static readonly IPixelTypeInformation Bgr24 = new Bgr24Information();
		private static readonly IPixelTypeInformation Bgr48 = new Bgr48Information();
		private static readonly IPixelTypeInformation Bgr96Float = new Bgr96FloatInformation();
		private static readonly IPixelTypeInformation Bgra32 = new Bgra32Information();
		private static readonly IPixelTypeInformation Gray64ComplexFloat = new ComplexInformation();
		private static readonly IPixelTypeInformation Bgr192ComplexFloat = new Bgr192ComplexInformation();
		private static readonly IPixelTypeInformation Unknown = new UnknownInformation();

		public static IPixelTypeInformation Info(this PixelType pixelType)
		{
			switch (pixelType)
			{
				case PixelType.UInt8: return UInt8;
				case PixelType.UInt16: return UInt16;
				case PixelType.UInt32: return UInt32;
				case PixelType.Float32: return Float32;
				case PixelType.Bgr24: return Bgr24;
				case PixelType.Bgr48: return Bgr48;
				case PixelType.Bgr96Float: return Bgr96Float;
				case PixelType.Bgra32: return Bgra32;
				case PixelType.Gray64ComplexFloat: return Gray64ComplexFloat;
				case PixelType.Bgr192ComplexFloat: return Bgr192ComplexFloat;
				default: return Unknown;
			}
		}
	}
}
