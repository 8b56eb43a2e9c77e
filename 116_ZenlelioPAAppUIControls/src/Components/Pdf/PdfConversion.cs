/*
 * Renders every page of a PDF file to its own temporary PNG image using PdfiumViewer and collects
 * the image paths. PdfConverter.ToPng builds the default settings, runs the conversion and hands
 * back the finished PdfConversion. A conversion instance is single use. Convert fills
 * GeneratedFiles, and only after all pages succeed does it publish that same list as
 * PdfPagesAsImagesPaths.
 */
namespace Zenlelio.PA.App.UI.Controls.Components.Pdf
{
    using System;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.Windows.Forms;
    using NLog;
    using PdfiumViewer;
    using Toolkit.Common.Utility;

    public class PdfConversionSettings
    {
        /// <summary>
        /// Default should be 96
        /// </summary>
        public int Dpi { get; set; } = 96;

        public bool ForPrint { get; set; } = false;
    }

    public class PdfConversion
    {
        public List<string> PdfPagesAsImagesPaths { get; private set; }

        public List<float> ScaledPageHeights = new List<float>();
        private static readonly ILogger Log = LogManager.GetLogger("PdfConversion");

        private readonly string _path;

        private readonly PdfConversionSettings _settings;

        public List<string> GeneratedFiles;

        public PdfConversion(string path, PdfConversionSettings settings)
        {
            _path = path ?? throw new ArgumentNullException(nameof(path));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public void Convert()
        {
            try
            {
                // A second call to Convert on the same instance throws, because GeneratedFiles is
                // already set.
                if (GeneratedFiles != null)
                {
                    throw new Exception("Convert was already executed.");
                }

                GeneratedFiles = new List<string>();

                using (var document = PdfDocument.Load(_path))
                {
                for (var i = 0; i < document.PageCount; i++)
                {
                    var width = document.PageSizes[i].Width;
                    var height = document.PageSizes[i].Height;
                    var aspect = width / height;

                    // Example: a 612 by 792 page on a primary screen 1920 pixels wide gives
                    // max(612, 1536) = 1536 and a height of 1536 / (612/792) ≈ 1987.8. After
                    // scaling by 0.6, the image is 921 by 1192 pixels.
                    var actualWidth = Math.Max(width, Screen.PrimaryScreen.Bounds.Width * .8);
                    var actualHeight = actualWidth / aspect;

                    var scale = 0.6;

                    var imageWidth = (int)(actualWidth * scale);
                    var imageHeight = (int)(actualHeight * scale);

                    // This records the page's own height, not the height of the rendered image.
                    ScaledPageHeights.Add(height);

                    var tempFile = PathHelper.GetTempFile("png");
                    Log.Debug("Creating temp file {Path} as image target.", tempFile);

                    using (var image = document.Render(i, imageWidth, imageHeight, _settings.Dpi, _settings.Dpi, _settings.ForPrint))
                    {
                        image.Save(tempFile, ImageFormat.Png);
                    }

                    GeneratedFiles.Add(tempFile);
                }
                }

                PdfPagesAsImagesPaths = GeneratedFiles;
            }
            catch (Exception e)
            {
                // On failure the error is logged and rethrown. GeneratedFiles keeps the paths
                // written so far, while PdfPagesAsImagesPaths stays unset.
                Log.Error(e, "Failed to execute conversion");
                throw;
            }
        }
    }

    public static class PdfConverter
    {
        public static PdfConversion ToPng(string path)
        {
            var conversionSettings = new PdfConversionSettings { Dpi = 96, ForPrint = false };
            var conversion = new PdfConversion(path, conversionSettings);
            conversion.Convert();
            return conversion;
        }
    }
}
