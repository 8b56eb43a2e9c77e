/*
 * Declares an accessor that fills a caller-supplied span from a region of one t and z plane.
 */
using System;
using System.Drawing;

namespace calnera.ImageAbstraction
{
	public interface IPixelReaderRGB : IPixelAccessor
	{
		bool ReadRGB<T>(Rectangle scaledBounds, Rectangle region,
			Span<T> interleavedPixels, int t, int z, RgbMode rgbMode,
			Interpolation interpolation, float opacity, int[] channels) where T : unmanaged;
	}
}
