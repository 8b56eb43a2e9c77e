using System;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.View;

namespace calnera.ImageAbstraction.Czi;

internal partial class CziPixelReader2D
{
    /// <summary>
    /// Composes the listed channels with the document's display setting (colours, palettes and
    /// mapping of each channel), scaled like Read64, into 32-bit pixels: B, G, R, A bytes for ARGB
    /// and BGRA, R, G, B, A for RGBA. The alpha is the opacity, or the brightest component with
    /// ALPHA_MAX_INTENSITY.
    /// </summary>
    public unsafe bool ReadRGB<T>(Rectangle scaledBounds, Rectangle region, Span<T> interleavedPixels, int t, int z,
        RgbMode rgbMode, Interpolation interpolation, float opacity, int[] channels) where T : unmanaged
    {
        var subsetBounds = GetUnscaledSubregionBounds(scaledBounds: scaledBounds, region: region, t: t, z: z);
        long size = (long)region.Width * region.Height * 4;
        if ((long)interleavedPixels.Length * sizeof(T) < size)
        {
            throw new ArgumentException("interleavedPixels too small", nameof(interleavedPixels));
        }

        // The document's setting is cloned, so selecting the channels leaves the document as it is.
        DisplaySetting displaySetting = m_accessor.ContainerDocument.Metadata.DisplaySetting.Clone();
        for (int c = 0; c < displaySetting.Channels.Count; c++)
        {
            displaySetting.Channels[c].IsSelected = Array.IndexOf(channels, c) >= 0;
        }

        double scale = (double)region.Width / subsetBounds.SizeX;
        BitmapSource bitmap = m_accessor.GetBitmapSource(subsetBounds, displaySetting, scale);
        if (bitmap.Format != PixelFormats.Bgra32)
        {
            bitmap = new FormatConvertedBitmap(bitmap, PixelFormats.Bgra32, null, 0);
        }

        fixed (T* buffer = &interleavedPixels.GetPinnableReference())
        {
            bitmap.CopyPixels(new System.Windows.Int32Rect(0, 0, region.Width, region.Height), (nint)buffer, (int)size, region.Width * 4);
            byte* p = (byte*)buffer;
            byte alpha = (byte)Math.Round(Math.Max(0f, Math.Min(1f, opacity)) * 255);
            for (long i = 0; i < size; i += 4)
            {
                if ((rgbMode & RgbMode.RGBA) != 0)
                {
                    (p[i], p[i + 2]) = (p[i + 2], p[i]);
                }
                p[i + 3] = (rgbMode & RgbMode.ALPHA_MAX_INTENSITY) != 0
                    ? Math.Max(p[i], Math.Max(p[i + 1], p[i + 2]))
                    : alpha;
            }
        }

        return true;
    }
}
