using System;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging.AccessModel;

/// <summary>
/// Defines a heightmap inside a <see cref="TopographyDataItem"/>.
/// </summary>
public class TopographyHeightMap
{
    private readonly WeakReference imageReference;
    private readonly TopographyHeightMapMetadata metadata;

    /// <summary>
    /// Holds the metadata by reference; the weak image reference may already be dead.
    /// </summary>
    internal TopographyHeightMap(WeakReference imageReference, TopographyHeightMapMetadata metadata)
    {
        this.imageReference = imageReference;
        this.metadata = metadata;
    }

    /// <summary>
    /// Gets the metadata of this heightmap.
    /// </summary>
    public TopographyHeightMapMetadata Metadata => metadata;

    /// <summary>
    /// Creates the corresponding image accessor.
    /// </summary>
    /// <returns>Returns an image accessor or <i>null</i>.</returns>
    public ImageAccessor CreateImageAccessor()
    {
        if (imageReference.Target is ImageDocument image)
        {
            return image.CreateAccessor(metadata.Bounds);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Maps the value to a color.
    /// </summary>
    /// <param name="value">The original heightmap value.</param>
    /// <returns>Returns a color.</returns>
    public ImagePalette.PaletteEntry GetColorMapping(double value)
    {
        if (imageReference.Target is ImageDocument image)
        {
            var channel = Metadata.Bounds.StartC;
            // Clamped to the last display channel so a StartC beyond the channel list does not
            // index out of range.
            channel = Math.Min(image.Metadata.DisplaySetting.Channels.Count - 1, channel);
            var position = image.Metadata.DisplaySetting.Channels[channel].GetNormalizedMappedValue(value);
            // Normalized position scaled to a palette index clamped to 0..255, e.g. 0.5 gives 127.
            var index = (int)Math.Max(0, Math.Min(255, position * 255));
            var entry = image.Metadata.DisplaySetting.Channels[channel].ActualPalette.Items[index];

            // The shared palette entry is returned, so callers must not modify it.
            return entry; // Note: no .Clone() because of performance reasons
        }
        else
        {
            // Without an image the value is cast straight to a byte for gray.
            var grayValue = (byte)value;
            return new ImagePalette.PaletteEntry(grayValue, grayValue, grayValue);
        }
    }
}
