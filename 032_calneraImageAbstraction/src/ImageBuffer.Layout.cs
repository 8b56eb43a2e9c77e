namespace calnera.ImageAbstraction
{
	/// <summary>
	/// The extent names and plane offsets the pixel classifier uses.
	/// </summary>
	public partial class ImageBuffer
	{
		public int SizeX => Width;
		public int SizeY => Height;
		public int SizeZ => Planes;

		/// <summary>Bytes of one channel (all planes).</summary>
		public int ChannelSize => (int)(PixelCount * SampleSize);

		public static ImageBuffer CreateNative(PixelType pixelType, int width, int height, int planes)
		{
			return CreateNative(pixelType, width, height, planes, 1);
		}

		/// <summary>
		/// A view (no copy) on channels [channel, channel + count) of this buffer.
		/// </summary>
		public ImageBuffer GetChannelView(int channel, int count)
		{
			return CreateView(PixelType, DataPtr + (int)GetVoxelOffset(0, 0, 0, channel), Width, Height, Planes, count);
		}

		/// <summary>
		/// Sample index (not bytes) of the first voxel of plane z in channel c.
		/// </summary>
		public int GetVoxelOffset(int z, int c)
		{
			return (c * Planes + z) * Height * Width;
		}
	}
}
