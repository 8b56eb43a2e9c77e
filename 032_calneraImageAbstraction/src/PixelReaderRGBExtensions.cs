using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Reading the colour composition of an image region straight into a 32bpp ARGB bitmap.
	/// </summary>
	public static class PixelReaderRGBExtensions
	{
		/// <summary>All channels, nearest neighbour, fully opaque.</summary>
		public static bool ReadBitmap(this IPixelReaderRGB reader, Rectangle scaledBounds, Rectangle region, Bitmap bitmap, int t, int z)
		{
			return ReadBitmap(reader, scaledBounds, region, bitmap, t, z, default(Interpolation), 1f, null);
		}

		/// <summary>The listed channels (null: all), fully opaque.</summary>
		public static bool ReadBitmap(this IPixelReaderRGB reader, Rectangle scaledBounds, Rectangle region, Bitmap bitmap, int t, int z, Interpolation interpolation, int[] channels)
		{
			return ReadBitmap(reader, scaledBounds, region, bitmap, t, z, interpolation, 1f, channels);
		}

		/// <summary>
		/// Composes the channels of the region (plane z, frame t) into the bitmap, which must be
		/// 32bpp ARGB and have the region's size; false when the reader refuses the region.
		/// </summary>
		public static bool ReadBitmap(this IPixelReaderRGB reader, Rectangle scaledBounds, Rectangle region, Bitmap bitmap, int t, int z, Interpolation interpolation, float opacity, int[] channels = null)
		{
			if (reader == null)
				throw new ArgumentNullException(nameof(reader));
			if (bitmap == null)
				throw new ArgumentNullException(nameof(bitmap));
			if (bitmap.PixelFormat != PixelFormat.Format32bppArgb)
				throw new ArgumentException("The bitmap must be 32bpp ARGB.", nameof(bitmap));

			int width = Math.Min(bitmap.Width, region.Width);
			int height = Math.Min(bitmap.Height, region.Height);
			byte[] pixels = new byte[region.Width * region.Height * 4];
			if (!reader.ReadRGB<byte>(scaledBounds, region, new Span<byte>(pixels), t, z, RgbMode.BGRA, interpolation, opacity, channels))
				return false;

			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			try
			{
				// Rows are copied one by one, as the bitmap's stride may exceed the region's row.
				for (int y = 0; y < height; y++)
					Marshal.Copy(pixels, y * region.Width * 4, data.Scan0 + y * data.Stride, width * 4);
			}
			finally
			{
				bitmap.UnlockBits(data);
			}
			return true;
		}
	}
}
