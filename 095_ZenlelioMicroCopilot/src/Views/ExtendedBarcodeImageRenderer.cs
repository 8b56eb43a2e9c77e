using System;
using System.IO;
using Barcoder;
using Barcoder.Renderer.Image;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Zenlelio.Micro.Copilot.Views
{
    /// <summary>
    /// Renders a barcode to an image stream, like Barcoder's image renderer, in the given foreground
    /// and background colors.
    /// </summary>
    internal sealed class ExtendedBarcodeImageRenderer
    {
        /// <summary>The quiet zone of a QR code, in modules, when the options give no margin.</summary>
        private const int DefaultMargin = 4;

        private readonly ImageRendererOptions options;
        private readonly Color foregroundColor;
        private readonly Color backgroundColor;

        public ExtendedBarcodeImageRenderer(ImageRendererOptions options, Color foregroundColor, Color backgroundColor)
        {
            this.options = options ?? throw new ArgumentNullException(nameof(options));
            this.foregroundColor = foregroundColor;
            this.backgroundColor = backgroundColor;
        }

        public void Render(IBarcode barcode, Stream outputStream)
        {
            ArgumentNullException.ThrowIfNull(barcode);
            ArgumentNullException.ThrowIfNull(outputStream);

            int margin = options.CustomMargin ?? DefaultMargin;
            int pixelSize = Math.Max(1, options.PixelSize);
            int width = (barcode.Bounds.X + 2 * margin) * pixelSize;
            int height = (barcode.Bounds.Y + 2 * margin) * pixelSize;

            Rgba32 foreground = foregroundColor.ToPixel<Rgba32>();
            using var image = new Image<Rgba32>(width, height, backgroundColor.ToPixel<Rgba32>());
            for (int y = 0; y < barcode.Bounds.Y; y++)
            {
                for (int x = 0; x < barcode.Bounds.X; x++)
                {
                    if (!barcode.At(x, y))
                    {
                        continue;
                    }

                    // Each module becomes a square of pixelSize pixels, shifted by the margin.
                    for (int dy = 0; dy < pixelSize; dy++)
                    {
                        for (int dx = 0; dx < pixelSize; dx++)
                        {
                            image[((x + margin) * pixelSize) + dx, ((y + margin) * pixelSize) + dy] = foreground;
                        }
                    }
                }
            }

            switch (options.ImageFormat)
            {
                case ImageFormat.Bmp:
                    image.SaveAsBmp(outputStream);
                    break;
                case ImageFormat.Gif:
                    image.SaveAsGif(outputStream);
                    break;
                case ImageFormat.Jpeg:
                    image.SaveAsJpeg(outputStream);
                    break;
                default:
                    image.SaveAsPng(outputStream);
                    break;
            }
        }
    }
}
