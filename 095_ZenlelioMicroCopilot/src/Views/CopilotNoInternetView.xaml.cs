/*
 * Shows a QR code of the fixed chat URL, generated in code during construction.
 * InitializeComponent must run first, because it creates the qrCodeImage element that
 * CreateBarcode fills.
 */
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Barcoder;
using Barcoder.Qr;
using Barcoder.Renderer.Image;
using SixLabors.ImageSharp;

#nullable enable

namespace Zenlelio.Micro.Copilot.Views
{
    public partial class CopilotNoInternetView : UserControl
    {
        public CopilotNoInternetView()
        {
            this.InitializeComponent();

            this.CreateBarcode();
        }

        public static string Url => "https://copilot-web.example/chat";

        private void CreateBarcode()
        {
            // Low error correction keeps the symbol small for this short text.
            var barcode = QrEncoder.Encode(Url, ErrorCorrectionLevel.L);

            var renderSettings = new ImageRendererOptions
            {
                ImageFormat = ImageFormat.Png,
                CustomMargin = 2
            };

            var renderer = new ExtendedBarcodeImageRenderer(renderSettings, SixLabors.ImageSharp.Color.Black, SixLabors.ImageSharp.Color.White);

            using (var memoryStream = new MemoryStream())
            {
                // Render barcode to the memory stream
                renderer.Render(barcode, memoryStream);
                // Rewinds the stream so that BitmapImage reads the PNG from its first byte rather
                // than from the end.
                memoryStream.Position = 0;

                // Set up the BitmapImage to display in the UI
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                // OnLoad decodes the image during EndInit, so the stream can be disposed when the
                // using block ends.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                // Freezing makes the bitmap read-only and usable from any thread.
                bitmapImage.Freeze();

                this.qrCodeImage.Source = bitmapImage;
            }
        }
    }
}
