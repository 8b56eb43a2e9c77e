using System;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Imaging.AccessModel;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging.Document;

/// <summary>
/// A helper class for checking if a image document is a topo image document
/// </summary>
public static class TopographyDocumentHelper
{
    /// <summary>
    /// Determines whether [is topo image] [the specified image document].
    /// </summary>
    /// <param name="imageDocument">The image document.</param>
    /// <returns><c>true</c> if [is topo image] [the specified image document]; otherwise, <c>false</c>.</returns>
    public static bool IsTopoImage(ImageDocument imageDocument)
    {
        // These initial values are overwritten by the out call.
        var textureChannelIndex = 0;
        var heightmapChannelIndex = 1;
        return IsTopoImage(imageDocument, out textureChannelIndex, out heightmapChannelIndex);
    }

    /// <summary>
    /// Determines whether [is topo image] [the specified image document].
    /// </summary>
    /// <param name="imageDocument">The image document.</param>
    /// <param name="textureChannelIndex">Index of the texture channel.</param>
    /// <param name="heightmapChannelIndex">Index of the heightmap channel.</param>
    /// <returns><c>true</c> if [is topo image] [the specified image document]; otherwise, <c>false</c>.</returns>
    public static bool IsTopoImage(ImageDocument imageDocument, out int textureChannelIndex, out int heightmapChannelIndex)
    {
        textureChannelIndex = 0;
        heightmapChannelIndex = 1;

        if (imageDocument == null)
        {
            return false;
        }

        var hasTopoMetaData = HasTopoMetadata(imageDocument);
        if (!hasTopoMetaData)
        {
            return false;
        }

        var topographyAccessor = new TopographyAccessor();
        topographyAccessor.Attach(imageDocument);
        // Needs at least one texture and one height map in the first item; the placeholders of an
        // empty item also pass.
        var hasTexture = topographyAccessor.Items.Count > 0 && topographyAccessor.Items[0].Textures.Count > 0 && topographyAccessor.Items[0].HeightMaps.Count > 0;
        if (!hasTexture)
        {
            return false;
        }

        imageDocument.DocumentSubType.Equals("Topography");
        // Fewer than two display channels cannot hold both texture and height map.
        if (imageDocument.Metadata.DisplaySetting.Channels.Count < 2)
        {
            return false;
        }

        // Only 32-bit float height maps qualify. This throws if the image has been collected and
        // the accessor is null.
        if (topographyAccessor.Items[0].HeightMaps[0].CreateImageAccessor().PixelType != PixelType.Gray32Float)
        {
            return false;
        }

        // Channel indices come from the first texture and first height map only.
        textureChannelIndex = topographyAccessor.Items[0].Textures[0].Metadata.Bounds.StartC;
        heightmapChannelIndex = topographyAccessor.Items[0].HeightMaps[0].Metadata.Bounds.StartC;

        return true;
    }

    /// <summary>
    /// Check for appropriate topo metadata.
    /// </summary>
    /// <param name="image">The image.</param>
    /// <returns><c>true</c> when there is appropriate metadata respectively <c>false</c>.</returns>
    public static bool HasTopoMetadata(ImageDocument image)
    {
        if (!image.Metadata.HasAppliances)
        {
            return false;
        }

        // The appliance id must match the one written by TopographyAccessor.
        var appliance = image.Metadata.Appliances.Find("Topography:1");
        if (appliance == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Make sure the topo image as reasonable min/max values
    /// </summary>
    public static void EnsureMinMaxValues(ImageDocument imageDocument)
    {
        // A topography image with at least two display channels is required before any channel
        // index is read.
        if (imageDocument == null || !IsTopoImage(imageDocument))
        {
            return;
        }

        // We need the heightmap image accessor
        var topographyAccessor = new TopographyAccessor();
        topographyAccessor.Attach(imageDocument);
        var heightMap = topographyAccessor.Items[0].HeightMaps[0];
        var heightMapAccessor = heightMap.CreateImageAccessor();
        if (heightMapAccessor != null)
        {
            double minimumValue, maximimValue;
            // If we have a 'LiverImageDocument' we know that the Metadata is not yet copied via DocumentOperationExecutor. Hence we cannot use the values stored in these Metadata
            if (imageDocument.IsDocumentTypeLiveImage())
            {
                // Live images scan every pixel because their stored sub-block values are not
                // usable yet.
                TopographyAccessor.FindMinMaxValues(heightMapAccessor, out minimumValue, out maximimValue);
            }
            else
            {
                _ = topographyAccessor.GetHeightmapMinimumMaximum(out minimumValue, out maximimValue);
            }

            // An empty or non-finite result, e.g. infinities from a map of only NaN values, falls
            // back to 0..100.
            if (double.IsNaN(minimumValue) || double.IsInfinity(minimumValue) || double.IsNaN(maximimValue) || double.IsInfinity(maximimValue))
            {
                minimumValue = 0;
                maximimValue = 100;
            }

            // The display channel comes from the height map's StartC.
            var channel = heightMapAccessor.Bounds.StartC;

            var valuesChangedMin = !DoubleUtility.AreClose(imageDocument.Metadata.DisplaySetting.Channels[channel].FixFloatImageMinValue, minimumValue);
            var valuesChangedMax = !DoubleUtility.AreClose(imageDocument.Metadata.DisplaySetting.Channels[channel].FixFloatImageMaxValue, maximimValue);

            // Values are written only when fixed min/max is off or differs, so repeated calls with
            // an unchanged range do not rewrite the settings.
            if (!imageDocument.Metadata.DisplaySetting.Channels[channel].UseFixFloatImageMinMaxValues || valuesChangedMin || valuesChangedMax)
            {
                imageDocument.Metadata.DisplaySetting.Channels[channel].FixFloatImageMaxValue = maximimValue;
                imageDocument.Metadata.DisplaySetting.Channels[channel].FixFloatImageMinValue = minimumValue;
                imageDocument.Metadata.DisplaySetting.Channels[channel].UseFixFloatImageMinMaxValues = true;
            }
        }
    }
}
