using System;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Pixel data in a managed array, channel after channel (planar): each channel holds
	/// Width x Height x Planes components, rows without padding. A BGRA buffer has four byte
	/// channels.
	/// </summary>
	public class ManagedImageBuffer : ImageBuffer
	{
		public ManagedImageBuffer(PixelType pixelType, int width, int height, int planes, int channels)
			: base(pixelType, width, height, planes, channels, true)
		{
		}

		/// <summary>Number of components of one channel.</summary>
		public new int ChannelSize => Width * Height * Planes;

		/// <summary>Number of components of all channels.</summary>
		public new int SampleCount => (int)base.SampleCount;
	}
}
