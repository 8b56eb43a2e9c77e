/*
 * Decides the compression settings for saving an image and records them as a string in the image's
 * metadata. HandleCompressionParameters first lets AdjustCompressionOptionsIfNeeded change the
 * options, except in AsIs mode, and then always writes the current parameters. That order matters:
 * a forced switch to uncompressed must happen before the string is built, or the metadata would
 * record a method that is not used.
 */
using System;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    public static class CompressionMetadataHelper
    {
        public static void HandleCompressionParameters(ImageDocument image, ImageSavingOptions options)
        {
            if (options.CompressionMode != SaveCompressionMode.AsIs)
            {
                AdjustCompressionOptionsIfNeeded(image, options);
            }

            AddCurrentCompressionInformationToMetadata(image, options);
        }

        /// <summary>
        /// In AsIs mode the options are ignored, and the method and quality come from the image's
        /// first unscaled block and its stored original parameters.
        /// </summary>
        private static string CompressionOptionsToString(string currentCompressionMethod,
            ImageSavingOptions options, int originalQuality)
        {
            string compressionMethod = options.CompressionMethod;
            int quality = options.Quality;
            if (options.CompressionMode == SaveCompressionMode.AsIs)
            {
                compressionMethod = currentCompressionMethod;
                quality = originalQuality;
            }

            CompressionParameters compressionParameters;
            switch (compressionMethod)
            {
                case "Uncompressed":
                    compressionParameters = new CompressionParameters(default, 0);
                    break;
                // Both Zstd variants count as lossless at quality 100, whatever quality was
                // requested.
                case "Zstd0":
                    compressionParameters = new CompressionParameters(true, 100);
                    break;
                case "Zstd1":
                    compressionParameters = new CompressionParameters(true, 100);
                    break;
                case "Jpg":
                    compressionParameters = new CompressionParameters(false, quality);
                    break;
                case "JpgXr":
                    // JpgXr counts as lossless only at full quality: quality 100 gives (true,
                    // 100), and quality 90 gives (false, 90).
                    compressionParameters = new CompressionParameters(quality > 99, quality);
                    break;
                // Any unknown method name is recorded the same way as uncompressed.
                default:
                    compressionParameters = new CompressionParameters(default, 0);
                    break;
            }

            return compressionParameters.ToString();
        }

        private static void AddCurrentCompressionInformationToMetadata(ImageDocument image, ImageSavingOptions options)
        {
            if (image is null || options is null)
            {
                return;
            }

            var unscaledBlock = image.SubBlocks.GetFirstUnscaledBlock();
            // With no unscaled block or no recorded method, the image is treated as uncompressed.
            string currentCompressionMethod = unscaledBlock?.OriginalCompressionMethod ?? "Uncompressed";
            CompressionParameters originalCompressionParameters;
            try
            {
                originalCompressionParameters =
                    CompressionParameters.FromString(image.Metadata.
                        TryGetInformation()?.TryGetImage()?.OriginalCompressionParameters);
            }
            catch (Exception e) when (e is FormatException or ArgumentNullException)
            {
                // Missing or unparsable original parameters fall back to quality 0.
                originalCompressionParameters = new CompressionParameters(default, 0);
            }

            // When the original was lossless, its quality is passed as 100, whatever value was
            // stored.
            image.Metadata.Information.Image.CurrentCompressionParameters = CompressionOptionsToString(
                currentCompressionMethod,
                options,
                originalCompressionParameters.Lossless == true ? 100 : originalCompressionParameters.Quality);
        }

        private static void AdjustCompressionOptionsIfNeeded(ImageDocument image, ImageSavingOptions options)
        {
            if (image is null || options is null)
            {
                return;
            }

            // Applies only to images that are a single row with more than one pixel across.
            if (image.Bounds.SizeX > 1 && image.Bounds.SizeY == 1)
            {
                // For example, a 512×1 image with 20 time points or several Z planes is always
                // saved uncompressed at quality 100.
                if (image.Bounds.SizeT > 1 || image.Bounds.SizeZ > 1)
                {
                    options.CompressionMethod = "Uncompressed";
                    options.Quality = 100;
                }
            }
        }
    }
}
