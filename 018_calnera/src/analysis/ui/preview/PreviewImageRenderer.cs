using System.Drawing;
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.ImageAbstraction;

namespace calnera.analysis.ui.preview
{
    /// <summary>
    /// Renders the first plane of one channel's preview layer into 32bpp ARGB pixels (bytes in
    /// B, G, R, A order, row by row) through the channel's colour gradient.
    /// </summary>
    internal static class PreviewImageRenderer
    {
        /// <summary>
        /// With autoRange the values span the layer's own minimum to maximum; otherwise the
        /// channel's display range is used, and a thresholded layer spans 0 to 1. Pixels at or
        /// below the lower end stay transparent. Returns null when the layer holds no plane.
        /// </summary>
        public static byte[] RenderLayerImage(IPreviewContext context, float[,,] layerData, PixelType pixelType, PreviewLayerDescription layer, InputId channelId, bool autoRange, out float minimum, out float maximum)
        {
            minimum = float.PositiveInfinity;
            maximum = float.NegativeInfinity;
            if (layerData == null || layerData.GetLength(2) == 0)
                return null;

            int sizeX = layerData.GetLength(0);
            int sizeY = layerData.GetLength(1);
            for (int y = 0; y < sizeY; y++)
            {
                for (int x = 0; x < sizeX; x++)
                {
                    float value = layerData[x, y, 0];
                    if (float.IsNaN(value))
                        continue;
                    if (value < minimum) minimum = value;
                    if (value > maximum) maximum = value;
                }
            }
            if (float.IsInfinity(minimum))
                return null;

            ChannelSettings settings = context?.GetColorSettings(channelId);
            double low = minimum, high = maximum;
            if (layer.Type.IsThresholded())
            {
                low = 0;
                high = 1;
            }
            else if (!autoRange && settings != null && settings.RangeMax > settings.RangeMin)
            {
                low = settings.RangeMin;
                high = settings.RangeMax;
            }

            ColorGradient gradient = settings?.Gradient;
            double span = high > low ? high - low : 1;
            var pixels = new byte[sizeX * sizeY * 4];
            for (int y = 0; y < sizeY; y++)
            {
                for (int x = 0; x < sizeX; x++)
                {
                    float value = layerData[x, y, 0];
                    if (float.IsNaN(value) || value <= low)
                        continue;
                    float position = (float)System.Math.Min(1.0, (value - low) / span);
                    Color color = gradient != null && gradient.ControlPoints.Length > 0
                        ? gradient.GetRgbValue(position)
                        : Color.FromArgb((int)(255 * position), (int)(255 * position), (int)(255 * position));
                    int i = (y * sizeX + x) * 4;
                    pixels[i] = color.B;
                    pixels[i + 1] = color.G;
                    pixels[i + 2] = color.R;
                    pixels[i + 3] = 255;
                }
            }
            return pixels;
        }
    }
}
