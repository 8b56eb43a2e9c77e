using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging.AccessModel;

/// <summary>
/// Provides access to topography data stored for the related <see cref="ImageDocument"/>.
/// </summary>
public class TopographyAccessor
{
    /// <summary>
    /// Rebuilt from the attached image's topography metadata on every resynchronization, so entries
    /// are never preserved across calls.
    /// </summary>
    private readonly TopographyDataItemCollection items = new();

    /// <summary>
    /// Weak so that the accessor and every item built from it do not keep the image document alive;
    /// all image access checks Target first.
    /// </summary>
    private WeakReference imageReference;
    /// <summary>
    /// Replaced by the appliance content on resynchronization, so edits made through Metadata
    /// before Attach are dropped if the image already carries topography metadata.
    /// </summary>
    private AppliancesTopographyMetadata metadata;

    /// <summary>
    /// Gets the metadata of the current (related) image.
    /// </summary>
    public AppliancesTopographyMetadata Metadata => metadata ?? (metadata = new AppliancesTopographyMetadata());

    /// <summary>
    /// Gets a collection of topography data items.
    /// </summary>
    public TopographyDataItemCollection Items => items;

    /// <summary>
    /// Gets the existing items in passed image document.
    /// </summary>
    /// <param name="image">The image document.</param>
    /// <returns>
    /// Returns the existing items. If no topography metadata exists then no items are returned.
    /// </returns>
    [return: NotNull]
    public static IEnumerable<TopographyDataItem> GetExistingItems([DisallowNull] ImageDocument image)
    {
        if (image is null)
        {
            throw new ArgumentNullException(nameof(image));
        }

        // Documents without a "Topography:1" appliance, or whose appliance holds no topography
        // metadata, yield an empty sequence rather than null.
        var appliance = image.Metadata.Appliances.Find("Topography:1");
        if (appliance != null)
        {
            var metadata = appliance.Data.Content as AppliancesTopographyMetadata;
            if (metadata == null)
            {
                yield break;
            }

            // One weak reference is shared by all yielded items, so none of them keeps the image
            // alive.
            var imageReference = new WeakReference(image);
            foreach (var itemMetadata in metadata.Items)
            {
                yield return new TopographyDataItem(imageReference, itemMetadata);
            }
        }
    }

    /// <summary>
    /// Gets height information from specified image accessor.
    /// </summary>
    /// <param name="heightMapAccessor">The height map accessor.</param>
    /// <param name="y">The line/row within the specified image.</param>
    /// <returns>Returns the required height values.</returns>
    public static Gray32FloatPixel[] GetHeightValuesForLine(ImageAccessor heightMapAccessor, int y)
    {
        // The clone keeps the accessor's other dimensions while the Y range is narrowed to the
        // single requested row; y is relative to the accessor's StartY.
        var sourceBounds = heightMapAccessor.Bounds.Clone();
        sourceBounds.StartY = heightMapAccessor.Bounds.StartY + y;
        sourceBounds.SizeY = 1;
        // Stride covers one row of 4-byte floats, e.g. 512 pixels give 2048 bytes.
        var byteStride = PixelHelper.GetBytesPerPixel(PixelType.Gray32Float) * heightMapAccessor.Bounds.SizeX;
        Int32Rect sourceRectangle = new(0, 0, heightMapAccessor.Bounds.SizeX, 1);
        var pixelData = new Gray32FloatPixel[heightMapAccessor.Bounds.SizeX];
        // Pixels the copy does not fill stay NaN, so callers can tell missing heights from real
        // zeros.
        for (var i = 0; i < pixelData.Length; i++)
        {
            pixelData[i].Value = float.NaN;
        }

        heightMapAccessor.CopyPixelsToArray(
            sourceBounds,
            Int32Rect.Empty,
            pixelData,
            byteStride,
            0,
            PixelType.Gray32Float,
            sourceRectangle,
            Int32Rect.Empty,
            null,
            BoundsOrigin.Absolute);

        return pixelData;
    }

    /// <summary>
    /// Find the minimum and maximum heightmap values.
    /// </summary>
    /// <param name="heightMapAccessor">The accessor for the current heightmap.</param>
    /// <param name="minPixelValue">The minimum pixel value.</param>
    /// <param name="maxPixelValue">The maxiumum pixel value.</param>
    /// <returns><see langword="true"/> if there are valid values, otherwise <see langword="false"/>.</returns>
    public static bool FindMinMaxValues(ImageAccessor heightMapAccessor, out double minPixelValue, out double maxPixelValue)
    {
        // Reads the height map row by row, so memory stays at one row regardless of image height.
        var heightmapSizeX = heightMapAccessor.Bounds.SizeX;
        var heightmapSizeY = heightMapAccessor.Bounds.SizeY;

        var minValue = float.PositiveInfinity;
        var maxValue = float.NegativeInfinity;

        for (var y = 0; y < heightmapSizeY; ++y)
        {
            var heightsRow = GetHeightValuesForLine(heightMapAccessor, y);
            for (var x = 0; x < heightmapSizeX; ++x)
            {
                var value = heightsRow[x].Value;

                // NaN and infinite heights are skipped so that gaps in the map do not widen the
                // range.
                if (!float.IsNaN(value) && !float.IsInfinity(value))
                {
                    if (maxValue < value)
                    {
                        maxValue = value;
                    }

                    if (minValue > value)
                    {
                        minValue = value;
                    }
                }
            }
        }

        // When no finite value exists the out values stay at positive and negative infinity;
        // callers must check the return value before using them.
        minPixelValue = minValue;
        maxPixelValue = maxValue;

        if (minValue == float.PositiveInfinity || maxValue == float.NegativeInfinity)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Attaches the specified image document.
    /// </summary>
    /// <param name="image">The image.</param>
    public void Attach(ImageDocument image)
    {
        // Only a weak reference is kept; if the image is collected later, Resynchronize leaves
        // Items empty.
        imageReference = new WeakReference(image);
        // Passing false reads existing topography metadata without adding an appliance to an image
        // that has none.
        Resynchronize(false);
    }

    /// <summary>
    /// Defines the subset as texture.
    /// </summary>
    /// <param name="itemId">The item id.</param>
    /// <param name="textureId">The texture id.</param>
    /// <param name="bounds">The bounds.</param>
    public void DefineSubsetAsTexture(string itemId, string textureId, SubsetBounds bounds)
    {
        var itemMetadata = EnsureDataItemMetadata(itemId);
        itemMetadata.Textures.Add(new TopographyTextureMetadata { Id = textureId, Bounds = bounds });

        // Resynchronize must run before the channel defaults, because it may register the
        // appliance and rebuild Items from the new metadata.
        Resynchronize(true);
        SetDefaultTextureChannelProperties(bounds, itemId, textureId);
    }

    /// <summary>
    /// Defines the subset as heightmap.
    /// </summary>
    /// <param name="itemId">The item id.</param>
    /// <param name="heightMapId">The height map id.</param>
    /// <param name="bounds">The bounds.</param>
    public void DefineSubsetAsHeightMap(string itemId, string heightMapId, SubsetBounds bounds)
    {
        var imageSubBlockMetadata = EnsureDataItemMetadata(itemId);
        imageSubBlockMetadata.HeightMaps.Add(new TopographyHeightMapMetadata() { Id = heightMapId, Bounds = bounds });

        Resynchronize(true);
        SetDefaultHeightmapChannelProperties(bounds, itemId, heightMapId);
    }

    /// <summary>
    /// Adds texture to the document.
    /// </summary>
    /// <param name="pixelType">Type of the pixel.</param>
    /// <param name="bounds">The bounds.</param>
    /// <param name="itemId">The item id.</param>
    /// <param name="textureId">The texture id.</param>
    public void AddTexture(PixelType pixelType, SubsetBounds bounds, string itemId, string textureId)
    {
        var imageSubBlockMetadata = EnsureDataItemMetadata(itemId);
        imageSubBlockMetadata.Textures.Add(new TopographyTextureMetadata { Id = textureId, Bounds = bounds });

        // The metadata entry is added even if the image is already gone; only the sub-block
        // creation is skipped.
        if (imageReference.Target is ImageDocument image)
        {
            image.SubBlocks.Add(new ImageSubBlock(pixelType, bounds));

            // Bounds are recalculated after each added sub-block so the new block falls within the
            // document extent.
            image.RecalculateBounds();
        }

        Resynchronize(true);
        SetDefaultTextureChannelProperties(bounds, itemId, textureId);
    }

    /// <summary>
    /// Adds height map to the document.
    /// </summary>
    /// <param name="pixelType">Type of the pixel.</param>
    /// <param name="bounds">The bounds.</param>
    /// <param name="itemId">The item id.</param>
    /// <param name="heightMapId">The height map id.</param>
    public void AddHeightMap(PixelType pixelType, SubsetBounds bounds, string itemId, string heightMapId)
    {
        var imageSubBlockMetadata = EnsureDataItemMetadata(itemId);
        imageSubBlockMetadata.HeightMaps.Add(new TopographyHeightMapMetadata { Id = heightMapId, Bounds = bounds });

        if (imageReference.Target is ImageDocument image)
        {
            image.SubBlocks.Add(new ImageSubBlock(pixelType, bounds));

            image.RecalculateBounds();
        }

        Resynchronize(true);
        SetDefaultHeightmapChannelProperties(bounds, itemId, heightMapId);
    }

    /// <summary>
    /// Defines the subset as default texture.
    /// </summary>
    public void DefineSubsetAsDefaultTexture(SubsetBounds bounds)
    {
        // The default variants always work on the first item and create an empty one when none
        // exists.
        if (Metadata.Items.Count == 0)
        {
            Metadata.Items.Add(new TopographyDataItemMetadata());
        }

        // Default textures and height maps have no id, so channel GroupId values become null.
        Metadata.Items[0].Textures.Add(new TopographyTextureMetadata { Bounds = bounds });

        Resynchronize(true);
        SetDefaultTextureChannelProperties(bounds, null, null);
    }

    /// <summary>
    /// Defines the subset as default heightmap.
    /// </summary>
    public void DefineSubsetAsDefaultHeightmap(SubsetBounds bounds)
    {
        if (Metadata.Items.Count == 0)
        {
            Metadata.Items.Add(new TopographyDataItemMetadata());
        }

        Metadata.Items[0].HeightMaps.Add(new TopographyHeightMapMetadata { Bounds = bounds });

        Resynchronize(true);
        SetDefaultHeightmapChannelProperties(bounds, null, null);
    }

    /// <summary>
    /// Resync XY bounds. This is a hack because the SubsetBounds (due to it dictionary implementation) is shared between datasets and image so, currently
    /// we have to do this manually (only internal usage so far)
    /// </summary>
    public void ChangeXYBounds(int newStartX, int newStartY, int newSizeX, int newSizeY)
    {
        // Only the first item is changed; each bound is overwritten in place, so any object
        // sharing these SubsetBounds sees the change.
        if (Metadata.Items.Count == 0)
        {
            return;
        }

        if (Metadata.Items[0].HeightMaps != null)
        {
            foreach (var map in Metadata.Items[0].HeightMaps)
            {
                map.Bounds.StartX = newStartX;
                map.Bounds.StartY = newStartY;
                map.Bounds.SizeX = newSizeX;
                map.Bounds.SizeY = newSizeY;
            }
        }

        if (Metadata.Items[0].Textures != null)
        {
            foreach (var texture in Metadata.Items[0].Textures)
            {
                texture.Bounds.StartX = newStartX;
                texture.Bounds.StartY = newStartY;
                texture.Bounds.SizeX = newSizeX;
                texture.Bounds.SizeY = newSizeY;
            }
        }
    }

    /// <summary>
    /// Re-synchronizes the topography information based on the internal reference of the image document.
    /// </summary>
    public void Resynchronize()
    {
        Resynchronize(true);
    }

    /// <summary>
    /// Add a sub block with texture value to current metadata-set.
    /// </summary>
    /// <param name="pixelType">Type of data that will assigned .</param>
    /// <param name="bounds">Expected bounds of texture.</param>
    public void AddTexture(PixelType pixelType, SubsetBounds bounds)
    {
        // Unlike the id-based overload, this always targets the first item, creating an empty one
        // if needed.
        var subBlock = new ImageSubBlock(pixelType, bounds);
        if (Metadata.Items.Count == 0)
        {
            Metadata.Items.Add(new TopographyDataItemMetadata());
        }

        Metadata.Items[0].Textures.Add(new TopographyTextureMetadata { Bounds = bounds });

        if (imageReference.Target is ImageDocument image)
        {
            image.SubBlocks.Add(subBlock);

            image.RecalculateBounds();
        }

        Resynchronize(true);
        SetDefaultTextureChannelProperties(bounds, null, null);
    }

    /// <summary>
    /// Add a sub block with heightmap value to current metadata-set.
    /// </summary>
    /// <param name="pixelType">Type of data that will assigned .</param>
    /// <param name="bounds">Expected bounds of heightmap.</param>
    public void AddHeightMap(PixelType pixelType, SubsetBounds bounds)
    {
        var subBlock = new ImageSubBlock(pixelType, bounds);
        if (Metadata.Items.Count == 0)
        {
            Metadata.Items.Add(new TopographyDataItemMetadata());
        }

        Metadata.Items[0].HeightMaps.Add(new TopographyHeightMapMetadata { Bounds = bounds });

        if (imageReference.Target is ImageDocument image)
        {
            image.SubBlocks.Add(subBlock);

            image.RecalculateBounds();
        }

        Resynchronize(true);
        SetDefaultHeightmapChannelProperties(bounds, null, null);
    }

    /// <summary>
    /// Determines whether the specified dimension and index is a topo texture.
    /// </summary>
    /// <param name="dimension">The dimension.</param>
    /// <param name="index">The index.</param>
    /// <returns><c>true</c> if the specified dimension and index is a texture; otherwise, <c>false</c>.</returns>
    public bool IsTexture(ImageDimension dimension, int index)
    {
        foreach (var item in Items)
        {
            foreach (var texture in item.Textures)
            {
                var bounds = texture.Metadata.Bounds;
                // The first texture whose bounds use this dimension decides the answer; later
                // textures are not checked.
                if (bounds.Contains(dimension))
                {
                    return index == bounds.GetStart(dimension);
                }
            }
        }

        // With no texture bound on C, a channel with no channel type counts as texture.
        if (dimension == ImageDimension.C && dimension == ImageDimension.C)
        {
            // TryGetChannelMetadata can grow the channel list so that index exists, so this query
            // may change the document.
            var channel = TryGetChannelMetadata(new SubsetBounds { StartC = index });
            if (channel != null)
            {
                return string.IsNullOrEmpty(channel.ChannelType);
            }
        }

        return false;
    }

    /// <summary>
    /// Determines whether the specified dimension and index is a heightmap.
    /// </summary>
    /// <param name="dimension">The dimension.</param>
    /// <param name="index">The index.</param>
    /// <returns><c>true</c> if the specified dimension and index is a heightmap; otherwise, <c>false</c>.</returns>
    public bool IsHeightMap(ImageDimension dimension, int index)
    {
        foreach (var item in Items)
        {
            foreach (var texture in item.HeightMaps)
            {
                var bounds = texture.Metadata.Bounds;
                if (bounds.Contains(dimension))
                {
                    return index == bounds.GetStart(dimension);
                }
            }
        }

        if (dimension == ImageDimension.C)
        {
            var channel = TryGetChannelMetadata(new SubsetBounds { StartC = index });
            // Null channel compares unequal, giving false.
            return channel?.ChannelType == DimensionChannelMetadata.ChannelTypes.Heightmap;
        }

        return false;
    }

    /// <summary>
    /// Tries to find the minimum and maximum of the heightmap.
    /// </summary>
    /// <param name="minimumValue">The heightmap minimum value.</param>
    /// <param name="maximumValue">The heightmap maximum value.</param>
    /// <returns><c>true</c> when values were found; othewise <c>false</c> and default values are returned.</returns>
    public bool GetHeightmapMinimumMaximum(out double minimumValue, out double maximumValue)
    {
        // The 0..100 range returned here matches the fallback that EnsureMinMaxValues applies.
        if (Items.Count == 0 || Items[0].HeightMaps.Count == 0)
        {
            minimumValue = 0;
            maximumValue = 100;
            return false;
        }

        var firstHeightMap = Items[0].HeightMaps[0];
        var heightMapAccessor = firstHeightMap?.CreateImageAccessor();
        if (heightMapAccessor == null)
        {
            minimumValue = 0;
            maximumValue = 100;
            return false;
        }

        // Min and max come from the values already stored for each sub-block; blocks with no
        // pixels or NaN values are left out.
        var subBlocks = heightMapAccessor.GetSubBlocks(null, 1.0, 0.05);

        minimumValue = double.NaN;
        maximumValue = double.NaN;

        foreach (var subBlock in subBlocks)
        {
            if (subBlock.HasPixels && !double.IsNaN(subBlock.Metadata.MinimumValueData) && !double.IsNaN(subBlock.Metadata.MaximumValueData))
            {
                if (double.IsNaN(minimumValue) || minimumValue > subBlock.Metadata.MinimumValueData)
                {
                    minimumValue = subBlock.Metadata.MinimumValueData;
                }

                if (double.IsNaN(maximumValue) || maximumValue < subBlock.Metadata.MaximumValueData)
                {
                    maximumValue = subBlock.Metadata.MaximumValueData;
                }
            }
        }

        // If these values are still not accurate, we need to fallback to use the fastest method here
        // to compute the heightmap image min max values. We will use a histogram here with fixed
        // sample size here.
        if (double.IsNaN(minimumValue) || double.IsNaN(maximumValue))
        {
            // The result is sampled, so it may not be the exact extreme of the height map; this
            // path still returns true.
            CalculateFastMinimumMaximum(heightMapAccessor, out minimumValue, out maximumValue);
        }

        return true;
    }

    private void CalculateFastMinimumMaximum(ImageAccessor accessor, out double minimum, out double maximum)
    {
        const int sampleSize = 3000;
        // At most 3000 samples are taken, which keeps the cost fixed for large images.
        var histogram = new ChannelHistogram { SampleSize = sampleSize };
        histogram.Update(accessor, 0, 0, 0, 0);
        minimum = histogram.MinComponentValueWithNonZeroFrequency;
        maximum = histogram.MaxComponentValueWithNonZeroFrequency;
    }

    private void Resynchronize(bool ensureMetadata)
    {
        // Cleared before the liveness check, so a collected image leaves Items empty and not
        // stale.
        items.Clear();

        if (imageReference.Target is not ImageDocument image)
        {
            return;
        }

        var appliance = image.Metadata.Appliances.Find("Topography:1");
        if (appliance != null)
        {
            // A null content cast leaves metadata null, and Metadata then lazily supplies an empty
            // instance.
            metadata = appliance.Data.Content as AppliancesTopographyMetadata;
        }
        else if (ensureMetadata)
        {
            var topographicMetadata = new ApplianceData();
            // Stores the current metadata field, which can be null here if Metadata was never
            // read.
            topographicMetadata.SetApplianceData("TopographyData", metadata);
            var applianceData = new Appliance { Id = "Topography:1", Data = topographicMetadata };

            image.Metadata.Appliances.Add(applianceData);
        }

        foreach (var itemMetadata in Metadata.Items)
        {
            Items.Add(new TopographyDataItem(imageReference, itemMetadata));
        }

        // There is always at least one item after resynchronizing a live image, even with empty
        // metadata.
        if (items.Count == 0)
        {
            items.Add(new TopographyDataItem(imageReference, new TopographyDataItemMetadata()));
        }
    }

    private TopographyDataItemMetadata EnsureDataItemMetadata(string itemId)
    {
        // Matched by Id with ==, so a null itemId finds an item whose Id is null.
        var itemMetadata = Metadata.Items.FirstOrDefault(t => t.Id == itemId);
        if (itemMetadata == null)
        {
            itemMetadata = new TopographyDataItemMetadata { Id = itemId };
            Metadata.Items.Add(itemMetadata);
        }

        return itemMetadata;
    }

    private void SetDefaultTextureChannelProperties(SubsetBounds bounds, string itemId, string textureId)
    {
        // Bounds without a C component have no channel to set up.
        if (!bounds.ValidC)
        {
            return;
        }

        var channel = TryGetChannelMetadata(bounds);
        if (channel != null)
        {
            // Null channel type marks the channel as texture for IsTexture.
            channel.ChannelType = null;
            channel.ChannelUnit = DimensionChannelMetadata.ChannelUnits.Micrometers;
            channel.GroupId1 = itemId;
            channel.GroupId2 = textureId;
        }
    }

    private void SetDefaultHeightmapChannelProperties(SubsetBounds bounds, string itemId, string heightmapId)
    {
        if (!bounds.ValidC)
        {
            return;
        }

        var channel = TryGetChannelMetadata(bounds);
        if (channel != null)
        {
            channel.ChannelType = DimensionChannelMetadata.ChannelTypes.Heightmap;
            channel.ChannelUnit = DimensionChannelMetadata.ChannelUnits.Micrometers;
            channel.GroupId1 = itemId;
            channel.GroupId2 = heightmapId;
        }
    }

    private DimensionChannelMetadata TryGetChannelMetadata(SubsetBounds bounds)
    {
        if (imageReference.Target is ImageDocument image)
        {
            DimensionChannelMetadataCollection channelsMetadata = null;

            // Bounds with StartB above zero take channels from that B node's metadata rather than
            // the document's.
            if (bounds.StartB > 0)
            {
                var bBounds = new SubsetBounds { StartB = bounds.StartB };
                var metadataNode = image.Metadata.MetadataNodes.Open(bBounds);
                channelsMetadata = metadataNode.Information.Image.Dimensions.Channels;
            }
            else
            {
                channelsMetadata = image.Metadata.Information.Image.Dimensions.Channels;
            }

            var startChannel = bounds.StartC;
            if (startChannel >= channelsMetadata.Count)
            {
                // Grows the channel list so that StartC is a valid index, e.g. StartC 3 with 2
                // channels grows the list to 4.
                channelsMetadata.SetSize(startChannel + 1);
            }

            var channel = channelsMetadata[startChannel];
            if (channel != null)
            {
                // Copies the pixel type of the matching sub-blocks into the channel when a subset
                // exists.
                var subBlockCollection = image.SubBlocks.GetSubset(bounds);
                if (subBlockCollection != null)
                {
                    channel.PixelType = subBlockCollection.PixelType;
                }
            }

            return channel;
        }

        return null;
    }
}
