using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace calnera.ImageAbstraction
{
    /// <summary>Composes channels of an image straight into a bitmap.</summary>
    public static class PixelReaderBitmapExtensions
    {
        /// <summary>
        /// Reads the region of the image scaled to scaledBounds, composed from the channels in
        /// their colours, into the top left of the bitmap (32 bit ARGB).
        /// </summary>
        public static unsafe bool ReadBitmap(this IPixelReaderRGB reader, Rectangle scaledBounds, Rectangle region, Bitmap bitmap, int t, int z, Interpolation interpolation, int[] channels)
        {
            int width = Math.Min(region.Width, bitmap.Width);
            int height = Math.Min(region.Height, bitmap.Height);
            if (width <= 0 || height <= 0)
            {
                return false;
            }
            var pixels = new uint[region.Width * region.Height];
            if (!reader.ReadRGB<uint>(scaledBounds, region, pixels, t, z, RgbMode.ARGB, interpolation, 1f, channels))
            {
                return false;
            }
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    uint* row = (uint*)((byte*)data.Scan0 + y * data.Stride);
                    for (int x = 0; x < width; x++)
                    {
                        row[x] = pixels[y * region.Width + x];
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return true;
        }
    }
}
