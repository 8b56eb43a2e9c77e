namespace calnera.ImageAbstraction.Czi;

using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Metadata;

public static class PixelCreator
{
    /// <summary>
    /// False for a null accessor or when its container is not an ImageDocument.
    /// </summary>
    public static bool IsBackgroundWhite(ImageAccessor? imageAccessor)
    {
        return imageAccessor is not null &&
               IsBackgroundWhite(imageAccessor.Container as ImageDocument);
    }

    public static bool IsBackgroundWhite(ImageDocument? imageDocument)
    {
        // Check if tranmission (brightfield) channel is present
        if (imageDocument is not null)
        {
            var imageMetaData = imageDocument.Metadata;

            // Each metadata level is checked with its Has flag first, so reading never creates
            // missing nodes.
            if (imageMetaData.HasInformation &&
                imageMetaData.Information.HasImage &&
                imageMetaData.Information.Image.HasDimensions &&
                imageMetaData.Information.Image.Dimensions.HasChannels)
            {
                foreach (var channel in imageMetaData.Information.Image.Dimensions.Channels)
                {
                    // Every channel must use the Brightfield contrast method, in any acquisition
                    // mode; one mismatch returns false.
                    if (channel.ContrastMethod != "Brightfield")
                    {
                        return false;
                    }
                }

                // Also reached when the channel list is empty, which returns true.
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Calls a non-public SDK method by reflection. A rename or signature change in the SDK fails
    /// only at run time, through a null GetMethod or an Invoke exception.
    /// </summary>
    private static bool InternalCopyValidPixelsToBuffer(ImageAccessor imageAccessor,
        SubsetBounds bounds,
        Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride,
        PixelType pixelType, Int32Rect rect, Int32Rect clipRect,
        DataMapping dataMapping, BoundsOrigin origin, bool includeLowerScales,
        CancellationToken cancel)
    {
        // CopyValidPixelsToBuffer used to be available as a public API.
        // In recent versions of the Zenlelio.Micro SDK it became internal.
        // It should be restored to be public to allow for some optimizations.
        // This hack is required in the mean time.
        return (bool)typeof(ImageAccessor)
            .GetMethod("InternalCopyValidPixelsToBuffer",
                BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(imageAccessor, new object[]
            {
                bounds,
                sourceClipRect,
                buffer,
                bufferSize,
                stride,
                pixelType,
                rect,
                clipRect,
                dataMapping,
                origin,
                includeLowerScales,
                cancel,
            })!;
    }
}
