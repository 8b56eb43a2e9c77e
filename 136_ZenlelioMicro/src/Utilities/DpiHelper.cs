using System.Windows.Media.Imaging;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>The resolution written into saved image frames.</summary>
    public static class DpiHelper
    {
        /// <summary>The resolution of a device-independent pixel.</summary>
        public const double DefaultDpi = 96.0;

        /// <summary>
        /// Writes the default resolution (96 dpi, unit inch) into the EXIF/TIFF resolution tags of the
        /// frame's metadata when that metadata can still be changed; frozen metadata stays as it is.
        /// </summary>
        public static void SetDefaultDPI(BitmapFrame frame)
        {
            if (frame?.Metadata is BitmapMetadata metadata && !metadata.IsFrozen)
            {
                try
                {
                    metadata.SetQuery("/app1/ifd/{ushort=282}", (ulong)DefaultDpi | (1UL << 32));
                    metadata.SetQuery("/app1/ifd/{ushort=283}", (ulong)DefaultDpi | (1UL << 32));
                    metadata.SetQuery("/app1/ifd/{ushort=296}", (ushort)2);
                }
                catch (NotSupportedException)
                {
                    // Formats without EXIF resolution tags keep the resolution of their pixels.
                }
            }
        }
    }
}
