using System;
using System.Drawing;

namespace calnera.ImageAbstraction
{
	public interface IPixelReader2D: IPixelAccessor
	{
		/// <summary>
		/// Reads a region of the image and stores the result in data
		/// </summary>
		/// <param name="scaledBounds">Size of the resulting image after reading.</param>
		/// <param name="region">Area which should be read.</param>
		/// <param name="data">Memory, where data from the input file are stored. The data need to have same byte size as the region at full resolution.</param>
		/// <param name="t">Time dimension.</param>
		/// <param name="z">The z index of the image (typically 0).</param>
		/// <param name="c">Channel dimension.</param>
		/// <param name="interpolation">Requested interpolation level or downsampling</param>
		/// <returns>Returns true in case of success.</returns>
		bool Read<T>(Rectangle scaledBounds, Rectangle region, Span<T> data, int t, int z, int c, Interpolation interpolation = Interpolation.Nearest) where T : unmanaged;


		/// <summary>
		/// Counterpart of Read for unmanaged memory; dataSize is a long, so buffers larger than a
		/// Span can hold can be read.
		/// </summary>
		bool Read64(Rectangle scaledBounds, Rectangle region, IntPtr data, long dataSize, int t, int z, int c, calnera.ImageAbstraction.Interpolation interpolation = calnera.ImageAbstraction.Interpolation.Nearest);
	}
}
