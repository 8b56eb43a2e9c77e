using System;
using System.Drawing;

namespace BrowserControls
{
    /// <summary>
    /// Screen DPI relative to 96 DPI, and scaling of sizes and images by it.
    /// </summary>
    public static class ScreenInfo
    {
        private static SizeF? s_scale;

        /// <summary>
        /// Horizontal and vertical scale of the screen against 96 DPI (1.0 at 96 DPI).
        /// </summary>
        public static SizeF ScreenDpiScaleSize
        {
            get
            {
                if (s_scale == null)
                {
                    using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                        s_scale = new SizeF(g.DpiX / 96f, g.DpiY / 96f);
                }
                return s_scale.Value;
            }
        }

        public static bool ScreenIsHighDpi
        {
            get { return ScreenDpiScaleSize.Width > 1f || ScreenDpiScaleSize.Height > 1f; }
        }

        public static int ScaleValueByDpiScale(int value)
        {
            return (int)Math.Round(value * ScreenDpiScaleSize.Width);
        }

        public static Size ScaleSizeByDpiScale(Size size)
        {
            SizeF scale = ScreenDpiScaleSize;
            return new Size((int)Math.Round(size.Width * scale.Width), (int)Math.Round(size.Height * scale.Height));
        }

        /// <summary>
        /// Returns a new bitmap of the image scaled by the screen scale; the given image is kept.
        /// </summary>
        public static Image ScaleImageByDpiScale(Image image)
        {
            if (image == null)
                return null;
            Size size = ScaleSizeByDpiScale(image.Size);
            var result = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, new Rectangle(Point.Empty, size));
            }
            return result;
        }
    }

    /// <summary>
    /// Win32 window message numbers.
    /// </summary>
    internal static class Win32
    {
        public enum Msgs
        {
            WM_MOUSEMOVE = 0x0200,
            WM_LBUTTONDOWN = 0x0201,
            WM_LBUTTONUP = 0x0202
        }
    }
}
