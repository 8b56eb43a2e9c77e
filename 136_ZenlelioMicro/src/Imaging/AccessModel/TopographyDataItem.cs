using System;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging.AccessModel;

/// <summary>
/// Available editing operations that can be performed with topographic data items.
/// </summary>
public class TopographyDataItem
{
    private readonly WeakReference imageReference;
    private readonly TopographyDataItemMetadata metadata;

    private readonly TopographyTextureCollection textures = new();
    private readonly TopographyHeightMapCollection heightMaps = new();

    /// <summary>
    /// Wraps the given metadata without copying it; the wrappers read and write that same metadata.
    /// </summary>
    internal TopographyDataItem(WeakReference imageReference, TopographyDataItemMetadata metadata)
    {
        this.imageReference = imageReference;
        this.metadata = metadata;

        foreach (var texture in metadata.Textures)
        {
            Textures.Add(new TopographyTexture(imageReference, texture));
        }

        foreach (var heightMap in metadata.HeightMaps)
        {
            HeightMaps.Add(new TopographyHeightMap(imageReference, heightMap));
        }

        // Items with no texture and no height map get one empty placeholder of each, so
        // Textures[0] and HeightMaps[0] exist; these placeholders are not added to metadata.
        if (metadata.Textures.Count == 0 && metadata.HeightMaps.Count == 0)
        {
            //// Ensure that we always have one texture & height map
            textures.Add(new TopographyTexture(this.imageReference, new TopographyTextureMetadata()));
            heightMaps.Add(new TopographyHeightMap(this.imageReference, new TopographyHeightMapMetadata()));
        }
    }

    /// <summary>
    /// Gets the metadata of this item.
    /// </summary>
    public TopographyDataItemMetadata Metadata => metadata;

    /// <summary>
    /// Gets a collection of topography textures.
    /// </summary>
    public TopographyTextureCollection Textures => textures;

    /// <summary>
    /// Gets a collection of topography height maps.
    /// </summary>
    public TopographyHeightMapCollection HeightMaps => heightMaps;
}
