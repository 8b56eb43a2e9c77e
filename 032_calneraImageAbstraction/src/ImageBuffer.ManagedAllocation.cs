namespace calnera.ImageAbstraction
{
	public partial class ImageBuffer
	{
		/// <summary>
		/// A buffer of the shape whose samples are allocated in a managed array (also after a
		/// Reset).
		/// </summary>
		protected ImageBuffer(PixelType pixelType, int width, int height, int planes, int channels, bool managed)
			: this(pixelType, width, height, planes, channels)
		{
			m_managed = managed;
			Allocate();
		}
	}
}
