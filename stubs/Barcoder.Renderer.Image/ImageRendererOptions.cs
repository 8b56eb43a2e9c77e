// Stand-in for Barcoder.Renderer.Image's rendering options.
namespace Barcoder.Renderer.Image
{
    public enum ImageFormat
    {
        Bmp,
        Gif,
        Jpeg,
        Png
    }

    public sealed class ImageRendererOptions
    {
        /// <summary>Pixels per module.</summary>
        public int PixelSize { get; set; } = 10;

        public ImageFormat ImageFormat { get; set; } = ImageFormat.Png;

        /// <summary>Quiet zone in modules on each side; the barcode's own default when null.</summary>
        public int? CustomMargin { get; set; }
    }
}
