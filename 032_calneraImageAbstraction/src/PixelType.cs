namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Pixel types.
	/// </summary>
	public enum PixelType
	{
		UInt8 = 0,
		UInt16 = 1,
		UInt32 = 2,
		Float32 = 3,
		Bgr24 = 4,
		Bgr48 = 5,
		Bgr96Float = 6,
		Bgra32 = 7,
		Gray64ComplexFloat = 8,
		Bgr192ComplexFloat = 9,
		/// <summary>
		/// 64-bit float gray values: callers name the type beside Float32; the image core holds none.
		/// </summary>
		Float64 = 10,
		/// <summary>
		/// Names of the same types as the image core and older callers spell them.
		/// </summary>
		UnsignedInt8 = UInt8,
		UnsignedInt16 = UInt16,
		UnsignedInt32 = UInt32,
		Float = Float32,
		Int8 = UInt8,
		Uint8 = UInt8,
		uint8 = UInt8,
		Gray8 = UInt8,
		Int16 = UInt16,
		Uint16 = UInt16,
		Gray16 = UInt16,
		Int32 = UInt32,
		Uint32 = UInt32,
		Gray32 = UInt32,
		Real = Float32,
		FGray32 = Float32,
		Gray32Float = Float32,
		UnsignedInteger8bit = UInt8, UnsignedInteger16bit = UInt16, UnsignedInteger32bit = UInt32, Float32bit = Float32,
		GRAY8 = UInt8, GRAY16 = UInt16, GRAY32_DBL = UInt32, GRAY_FLOAT = Float32,
		Unsigned8 = UInt8, Unsigned16 = UInt16, Unsigned32 = UInt32,
		unsigned8bit = UInt8, unsigned16bit = UInt16, float32 = Float32, // the hub plug-in's (084) names
		BGRA = Bgra32,
		/// <summary>
		/// Component types as the histogram names them: 8 bit, 16 bit and 32 bit integer.
		/// </summary>
		Unsigned = UInt8, UnsignedInteger = UInt16, Signed = UInt32,
		/// <summary>
		/// The component types of the pixel types (see IPixelTypeInformation.ComponentType); the
		/// floating-point component is the one of Float32 and Bgr96Float.
		/// </summary>
		ComponentUint8 = UInt8,
		ComponentUint16 = UInt16,
		ComponentUint32 = UInt32,
		ComponentFloat64 = Float32,
		/// <summary>
		/// Marks a pixel type that is unknown or not supported.
		/// </summary>
		Invalid = -1,
		Unknown = Invalid,
		Undefined = Invalid,
		UINT16 = UInt16, UNKNOWN = Invalid, // as the data transformation (007) spells them
	}
}
