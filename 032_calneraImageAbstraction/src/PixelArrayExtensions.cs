using System;
using System.Drawing;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Reads and writes arrays of the accessor's pixel type (its plain numeric type or its pixel
	/// struct) through the type information of that pixel type; false for an array of another type.
	/// </summary>
	public static class PixelArrayExtensions
	{
		public static bool ReadArray(this IPixelReader2D reader, Rectangle scaledBounds, Rectangle region, Array data, int t, int z, int c, Interpolation interpolation = Interpolation.Nearest)
		{
			return reader.PixelType.Info().ReadArray(reader, scaledBounds, region, data, 0, t, z, c, interpolation);
		}

		public static bool ReadArray(this IPixelReader2D reader, Rectangle scaledBounds, Rectangle region, Array data, int dataIndex, int t, int z, int c, Interpolation interpolation = Interpolation.Nearest)
		{
			return reader.PixelType.Info().ReadArray(reader, scaledBounds, region, data, dataIndex, t, z, c, interpolation);
		}

		public static bool WriteArray(this IPixelWriter2D writer, Rectangle region, Array data, int dataIndex, int t, int z, int c)
		{
			return writer.PixelType.Info().WriteArray(writer, region, data, dataIndex, t, z, c);
		}
	}
}
