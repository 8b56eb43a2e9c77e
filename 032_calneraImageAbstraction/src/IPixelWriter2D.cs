using System;
using System.Drawing;

namespace calnera.ImageAbstraction
{
	public interface IPixelWriter2D: IPixelAccessor
	{
		/// <summary>
		/// Writes data to the image.
		/// </summary>
		/// <param name="region">The region of the image to write to.</param>
		/// <param name="data">The memory to be written.</param>
		/// <param name="t">Time dimension.</param>
		/// <param name="z">The z index of the image.</param>
		/// <param name="c">Channel dimension.</param>
		bool Write<T>(Rectangle region, Span<T> data, int t, int z, int c) where T : unmanaged;


		/// <summary>
		/// Unmanaged-pointer counterpart of Write; dataSize gives the buffer length in bytes as a
		/// long.
		/// </summary>
		bool Write64(Rectangle region, IntPtr data, long dataSize, int t, int z, int c);
	}
}
