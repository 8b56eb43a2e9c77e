using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace calnera.browser
{
    /// <summary>Drawing helpers of the gallery thumbnails.</summary>
    internal static unsafe class SimpleDraw
    {
        /// <summary>A new 32-bit ARGB bitmap with a copy of the pixels (4 bytes a pixel, B G R A).</summary>
        public static Bitmap NewBitmapRGB(byte* pixels, int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    byte* src = pixels + (long)y * width * 4;
                    byte* dst = (byte*)data.Scan0 + (long)y * data.Stride;
                    System.Buffer.MemoryCopy(src, dst, data.Stride, width * 4);
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }

        /// <summary>A rectangle with rounded corners of the given radius.</summary>
        public static void Rectangle(Graphics graphics, Pen pen, int x, int y, int width, int height, int radius)
        {
            int d = System.Math.Min(2 * radius, System.Math.Min(width, height));
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddArc(x, y, d, d, 180, 90);
                path.AddArc(x + width - d, y, d, d, 270, 90);
                path.AddArc(x + width - d, y + height - d, d, d, 0, 90);
                path.AddArc(x, y + height - d, d, d, 90, 90);
                path.CloseFigure();
                graphics.DrawPath(pen, path);
            }
        }
    }
}
