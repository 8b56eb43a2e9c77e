namespace Zenlelio.Micro.Imaging.Primitives
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;

    /// <summary>
    /// Turns an <see cref="Image2d"/> into a GDI+ <see cref="Bitmap"/>: Gray8 as 8-bit indexed with a
    /// gray palette, Bgr24 and Bgra32 as they are, Gray16 and Bgr48 reduced to their high bytes.
    /// </summary>
    public static class Image2dToBitmapConverter
    {
        /// <summary>
        /// The bitmap of the image. With <paramref name="shareBuffer"/> a Gray8, Bgr24 or Bgra32
        /// bitmap uses the image's own pixel memory (valid as long as the image is); otherwise the
        /// pixels are copied.
        /// </summary>
        public static unsafe Bitmap GetBitmap(Image2d image, bool shareBuffer)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            PixelFormat format;
            switch (image.PixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                    format = PixelFormat.Format8bppIndexed;
                    break;
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                    format = PixelFormat.Format24bppRgb;
                    break;
                case PixelType.Bgra32:
                    format = PixelFormat.Format32bppArgb;
                    break;
                default:
                    throw new NotSupportedException(image.PixelType.ToString());
            }

            bool sameLayout = image.PixelType == PixelType.Gray8 || image.PixelType == PixelType.Bgr24 || image.PixelType == PixelType.Bgra32;
            Bitmap bitmap = shareBuffer && sameLayout
                ? new Bitmap(image.Width, image.Height, image.Stride, format, image.GetDataBuffer())
                : new Bitmap(image.Width, image.Height, format);

            if (format == PixelFormat.Format8bppIndexed)
            {
                var palette = bitmap.Palette;
                for (int i = 0; i < 256; i++)
                {
                    palette.Entries[i] = Color.FromArgb(i, i, i);
                }

                bitmap.Palette = palette;
            }

            if (shareBuffer && sameLayout)
            {
                return bitmap;
            }

            var data = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, format);
            try
            {
                byte* source = (byte*)image.GetDataBuffer();
                byte* destination = (byte*)data.Scan0;
                int rowBytes = image.Width * Image.GetPixelFormatSize(format) / 8;
                for (int y = 0; y < image.Height; y++)
                {
                    byte* sourceRow = source + ((long)y * image.Stride);
                    byte* destinationRow = destination + ((long)y * data.Stride);
                    if (sameLayout)
                    {
                        Buffer.MemoryCopy(sourceRow, destinationRow, rowBytes, rowBytes);
                    }
                    else
                    {
                        // 16-bit components: the high byte of each little-endian value.
                        for (int x = 0; x < rowBytes; x++)
                        {
                            destinationRow[x] = sourceRow[(2 * x) + 1];
                        }
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }

            return bitmap;
        }
    }
}
