using System;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Pixel data in a managed array, channel after channel (planar): each channel holds
	/// Width x Height x Planes components, rows without padding. A BGRA buffer has four byte
	/// channels.
	/// </summary>
	public class ManagedImageBuffer
	{
		public ManagedImageBuffer(PixelType pixelType, int width, int height, int planes, int channels)
		{
			PixelType = pixelType;
			Width = width;
			Height = height;
			Planes = planes;
			Channels = channels;
			Data = CreateArray(pixelType, ChannelSize * channels);
		}

		public PixelType PixelType { get; }
		public int Width { get; }
		public int Height { get; }
		public int Planes { get; }
		public int Channels { get; }

		/// <summary>Number of components of one channel.</summary>
		public int ChannelSize => Width * Height * Planes;

		public Array Data { get; }

		private static Array CreateArray(PixelType pixelType, int count)
		{
			switch (pixelType)
			{
				case PixelType.UInt16: return new ushort[count];
				case PixelType.UInt32: return new uint[count];
				case PixelType.Float32: return new float[count];
				default: return new byte[count];
			}
		}
	}
}
