using System;

namespace calnera.ImageAbstraction
{
	public partial class ImageBuffer
	{
		/// <summary>
		/// The number of channels (as the alignment core names it).
		/// </summary>
		public int SizeC => Channels;

		/// <summary>
		/// An empty buffer of the given pixel type, to be sized by Reset and then allocated.
		/// </summary>
		public static ImageBuffer CreateNative(PixelType pixelType)
		{
			return new ImageBuffer(pixelType, 0, 0, 0, 0);
		}

		/// <summary>
		/// Releases the memory and gives the buffer new dimensions; Allocate makes the new memory.
		/// </summary>
		public void Reset(PixelType pixelType, int width, int height, int planes, int channels)
		{
			Dispose();
			Data = null;
			PixelType = pixelType;
			Width = width;
			Height = height;
			Planes = planes;
			Channels = channels;
			SampleSize = GetSampleSize(pixelType);
		}
	}
}

namespace calnera.ImageAbstraction
{
	public static class ImageBufferAccess
	{
		/// <summary>
		/// Reads the region of the image scaled to the given bounds into the allocated buffer;
		/// false when the buffer is not allocated or the image can't give the pixels.
		/// </summary>
		public static bool ReadImage(this IPixelReader2D reader, System.Drawing.Rectangle scaledBounds, System.Drawing.Rectangle region, ImageBuffer buffer, int t, int z, int c)
		{
			if (buffer == null || !buffer.IsAllocated)
				return false;
			return reader.Read64(scaledBounds, region, buffer.DataPtr, buffer.BufferSize, t, z, c);
		}

		/// <summary>
		/// Writes the allocated buffer into the region of the image; false when the buffer is not
		/// allocated or the image does not take the pixels.
		/// </summary>
		public static bool WriteImage(this IPixelWriter2D writer, System.Drawing.Rectangle region, ImageBuffer buffer, int t, int z, int c)
		{
			if (buffer == null || !buffer.IsAllocated)
				return false;
			return writer.Write64(region, buffer.DataPtr, buffer.BufferSize, t, z, c);
		}
	}
}
