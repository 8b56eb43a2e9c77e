using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Barcoder;

namespace Zenlelio.Micro.Copilot.Views
{
    internal sealed class BarcodeImageRenderer
    {
        private readonly Color foregroundColor;

	    private readonly Color backgroundColor;

	    public BarcodeImageRenderer(Color? foregroundColor = null, Color? backgroundColor = null)
	    {
	        this.foregroundColor = foregroundColor ?? Colors.Black;
	        this.backgroundColor = backgroundColor ?? Colors.White;
	    }

	    /// <summary>
	    /// Render the barcode to the given stream. A border in the background
	    /// color is added around the barcode of width 2 (per side).
	    /// </summary>
	    /// <param name="barcode">The barcode to be rendered.</param>
	    /// <param name="outputStream">The stream that the image is written to.</param>
	    public void Render(IBarcode barcode, Stream outputStream)
	    {
	        ArgumentNullException.ThrowIfNull(barcode);
	        ArgumentNullException.ThrowIfNull(outputStream);

	        // Initialize
	        int width = barcode.Bounds.X + 4;

	        int height = barcode.Bounds.Y + 4;

	        // A 2-pixel margin on each side adds 4 to each dimension. For example, a 21×21 code
	        // gives a 25×25 image with 100-byte rows, 2500 bytes in all.
	        int stride = width * 4; // BGRA, 1 byte per component

	        byte[] imagePixels = new byte[stride * height];

	        // Fill image buffer with the background color
	        for (int q = 0; q < imagePixels.Length; q += 4)
	        {
	            SetPixel(imagePixels, q, backgroundColor);
	        }

	        // Loop through barcode matrix
	        for (int j = 0; j < barcode.Bounds.Y; j++)
	        {
	            for (int i = 0; i < barcode.Bounds.X; i++)
	            {
	                // Set foreground pixel
	                if (barcode.At(i, j))
	                {
	                    // Each module becomes exactly one pixel, shifted by the margin on both
	                    // axes. Module (0,0) lands at pixel (2,2), byte (2*width+2)*4.
	                    int offset = (((j + 2) * width) + (i + 2)) * 4;

	                    SetPixel(imagePixels, offset, foregroundColor);
	                }
	            }
	        }

	        // Write to bitmap
	        BitmapSource source = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, imagePixels, stride);

	        // Save
	        PngBitmapEncoder encoder = new PngBitmapEncoder();

	        encoder.Frames.Add(BitmapFrame.Create(source));

	        encoder.Save(outputStream);
	    }

	    private static void SetPixel(byte[] pixels, int offset, Color color)
	    {
	        // This byte order must match PixelFormats.Bgra32 as passed to BitmapSource.Create.
	        // Writing in RGB order would swap red and blue.
	        pixels[offset + 0] = color.B; // Blue
	        pixels[offset + 1] = color.G; // Green
	        pixels[offset + 2] = color.R; // Red
	        pixels[offset + 3] = color.A; // Alpha
	    }
    }
}
