using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Storage;
using Zenlelio.Micro.Utilities;
using Rect = System.Windows.Rect;
using Point = System.Windows.Point;

namespace Zenlelio.Micro.Imaging.Codecs;

/// <summary>
/// Public helper functions on handling images.
/// </summary>
public static class ImageCodecHelper
{
    /// <summary>
    /// Maximum size of images shown in the 'Content' view on frontends.
    /// </summary>
    public const int MaxContentImageSize = 8192;

    /// <summary>
    /// Expected root name in image XML meta data files.
    /// </summary>
    public const string ImageMetadataXmlRootName = "ImageMetadata";

    /// <summary>
    /// Expected root name in all sub block XML meta data files.
    /// </summary>
    public const string SubBlockMetadataXmlRootName = "METADATA";

    /// <summary>
    /// Metadata file associated with the host image.
    /// </summary>
    public const string MetadataFileEndingWithExtension = "_metadata.xml";

    /// <summary>
    /// Metadata file associated with the host image.
    /// </summary>
    public const string MetadataFileEndingWithoutExtension = "_metadata";

    /// <summary>
    /// Sub block 'microscope image' folder suffix.
    /// </summary>
    public const string SubBlockImageFolderSuffix = "_files";

    /// <summary>
    /// Possible key for scaling factor for content of overview images.
    /// </summary>
    public const string OverviewImageScalingFactor = "OverviewImageScalingFactor";

    /// <summary>
    /// Resets the display metadata and channels.
    /// </summary>
    public static void ResetDisplayMappingAndChannels(ImageMetadataStore metadata, PixelType pixelType, int componentBitCount, bool disableColorMode = false)
    {
        // A null store is ignored, so callers may pass metadata that was never loaded.
        if (metadata == null)
            return;

        // Channel ranges follow the bit depth implied by the pixel type, while the stored
        // ComponentBitCount takes the caller's value; the two can differ, for example when 12-bit
        // data sits in a 16-bit pixel type.
        int bitCount = PixelHelper.GetComponentBitCount(pixelType);

        foreach (ChannelSetting channel in metadata.DisplaySetting.Channels)
        {
            // Reset must come before InitializeRange so the range is rebuilt from a cleared 0..1
            // mapping instead of stacking on the previous one.
            channel.Reset(0.0, 1.0);
            channel.InitializeRange(bitCount, pixelType);

            if (disableColorMode)
                channel.ColorMode = ChannelColorModes.None;
        }

        // Both the image-level and the per-channel pixel type are written, so readers of either
        // level see the same format.
        metadata.Information.Image.PixelType = pixelType;
        metadata.Information.Image.ComponentBitCount = componentBitCount;

        foreach (DimensionChannelMetadata channel in metadata.Information.Image.Dimensions.Channels)
        {
            channel.PixelType = pixelType;
            channel.ComponentBitCount = componentBitCount;
        }
    }

    /// <summary>
    /// The extension is matched exactly, including case and the leading dot, so ".TIF" or "tif"
    /// falls through and throws. All bitmaps go into one encoder; formats with a single frame may
    /// keep only the first.
    /// </summary>
    public static void SaveFramesInStorageItem(IStorageItem storageItem, string extension,
        BitmapSource[] bitmaps, ImageSavingOptions options)
    {
        BitmapEncoder encoder = null;

        switch (extension)
        {
            case ".bmp":
                encoder = new BmpBitmapEncoder();
                break;
            case ".tif":
            case ".tiff":
                encoder = new TiffBitmapEncoder();
                // An unrecognised or empty compression name leaves the encoder's default
                // compression in place instead of failing.
                if (Enum.TryParse(options.CompressionMethod, true, out TiffCompressOption compressOption))
                {
                    ((TiffBitmapEncoder)encoder).Compression = compressOption;
                }
                break;
            case ".jpg":
            case ".jpeg":
                // The JPEG quality level is passed through unchanged, so it must already lie
                // within the range the encoder accepts.
                encoder = new JpegBitmapEncoder { QualityLevel = options.Quality };
                break;
            case ".png":
                encoder = new PngBitmapEncoder();
                break;
            case ".gif":
                encoder = new GifBitmapEncoder();
                break;
            case ".wmp":
            case ".wdp":
                // Quality 100 switches to lossless mode; any lower value stays lossy with that
                // quality level.
                WmpBitmapEncoder wmpEncoder = new()
                {
                    // Doing a conventional lossless compression would lead the WmpBitmapEncoder throwing
                    // an exception as it tries to set a quantized parameter. That's why we explicilty
                    // set the lossless flag.
                    Lossless = options.Quality > 99,
                    QualityLevel = (byte)options.Quality
                };

                encoder = wmpEncoder;
                break;
        }

        // Unsupported extensions are rejected before the stream is opened, so the target item is
        // not created or truncated.
        if (encoder == null)
            throw new ArgumentException($"No Encoder support for file type {extension} when trying to save {storageItem.UserFriendlyUriString}");

        using (Stream stream = storageItem.OpenStream(StreamOpenMode.Write))
        {
            foreach (BitmapSource bitmap in bitmaps)
            {
                BitmapFrame frame = BitmapFrame.Create(bitmap);
                // Each frame gets the default DPI so the saved file does not carry the source
                // bitmap's resolution.
                DpiHelper.SetDefaultDPI(frame);
                encoder.Frames.Add(frame);
            }

            encoder.Save(stream);
        }
    }

    /// <summary>
    /// Get the bitmapSourse for imageAccessor using BitmapSource.
    /// Will get different bitmapSourse according to supports16Bit and supportsFloat value.
    /// </summary>
    /// <param name="imageAccessor">give a ImageAccessor.</param>
    /// <param name="displaySetting">give display setting.</param>
    /// <param name="scale">give a scale.</param>
    /// <param name="supports16Bit">give a bool value.</param>
    /// <param name="supportsFloat">give a bool value.</param>
    /// <returns>Return BitmapSourse image.</returns>
    public static BitmapSource GetBitmapSourceForImageAccessor(
        ImageAccessor imageAccessor,
        DisplaySetting displaySetting,
        double scale,
        bool supports16Bit,
        bool supportsFloat)
    {
        BitmapSource bitmapSource;
        // High-bit-depth or float output reads raw data from the first sub block with an empty
        // mapping, so the display setting is ignored; the accessor must have at least one sub
        // block.
        if (supports16Bit || supportsFloat)
        {
            DataMapping imageMapping = new();
            bitmapSource = imageAccessor.GetSubBlocks()[0].GetBitmapSource(null, imageMapping, scale, supports16Bit, supportsFloat);
        }
        else
        {
            bitmapSource = imageAccessor.GetBitmapSource(null, displaySetting, scale);
        }

        return bitmapSource;
    }

    /// <summary>
    /// Gets the scaling factor needed to keep the image size optimal for thumbnails and previews.
    /// </summary>
    /// <param name="sourceImage">Source image to enable the function to compute the dimension of it.</param>
    /// <param name="maxOutputImageSize">The maximum output image size.</param>
    /// <returns>The scaling factor to be used.</returns>
    public static double GetImageScalingFactor(ImageDocument sourceImage, int maxOutputImageSize)
    {
        // A missing image or an empty dimension yields 0, which callers must treat as "no scale",
        // not as a real factor.
        if (sourceImage == null)
            return 0.0;

        int sourceImageSizeX = sourceImage.Bounds.SizeX;
        int sourceImageSizeY = sourceImage.Bounds.SizeY;

        if (sourceImageSizeX == 0 || sourceImageSizeY == 0)
            return 0.0;

        // A zero or negative limit means no limit; the -1 test is already covered by the first
        // condition.
        if (maxOutputImageSize <= 0 || maxOutputImageSize == -1)
        {
            return 1.0;
        }

        // maxOutputImageSize assumed to be more than 0
        double targetImageSizeX = maxOutputImageSize;
        double targetImageSizeY = maxOutputImageSize;

        // The smaller axis ratio keeps the whole image inside a square of the target size.
        // Example: 16000×8000 with limit 8192 gives min(0.512, 1.024) = 0.512.
        double maxScale = targetImageSizeX / sourceImageSizeX;
        double maxScaleY = targetImageSizeY / sourceImageSizeY;

        double desiredScale = Math.Min(maxScale, maxScaleY);

        // restrict scale to 1.0
        return Math.Min(1.0, desiredScale);
    }

    /// <summary>
    /// Adds a custom key to metadata with scaling factor information.
    /// </summary>
    /// <param name="metadata">The metadata to add the information into.</param>
    /// <param name="scale">The scaling factor to be used.</param>
    public static void AddScalingFactorInMetadata(ImageMetadataStore metadata, double scale)
    {
        if (metadata == null)
            return;

        // The value is stored in invariant-culture form so it parses the same way under any
        // locale.
        metadata.CustomAttributes[OverviewImageScalingFactor] = PropertyConverter.GetInvariantStringFromDouble(scale);
    }

    /// <summary>
    /// Adds a custom key to metadata with scaling factor information.
    /// </summary>
    /// <param name="imageDocument">The metadata to add the information into.</param>
    /// <param name="maxOutputImageSize">The maximum output image size.</param>
    public static void AddScalingFactorInMetadata(ImageDocument imageDocument, int maxOutputImageSize)
    {
        if (imageDocument == null)
            return;

        double scale = GetImageScalingFactor(imageDocument, maxOutputImageSize);

        AddScalingFactorInMetadata(imageDocument.Metadata, scale);
    }

    /// <summary>
    /// TIFF is listed explicitly but behaves like every other non-WMP format: only WMP/WDP report
    /// 16-bit support.
    /// </summary>
    public static bool Supports16Bit(string extension)
    {
        return extension switch
        {
            ".tif" or ".tiff"
                => false,
            ".wmp" or ".wdp"
                => true,
            _ => false,
        };
    }

    public static bool SupportsFloat(string extension)
    {
        return extension switch
        {
            ".wmp" or ".wdp"
                => true,
            _ => false,
        };
    }
}
