using System;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging.AccessModel;

/// <summary>
/// Defines a texture channel inside a <see cref="TopographyDataItem"/>.
/// </summary>
public class TopographyTexture
{
    private readonly WeakReference imageReference;
    private readonly TopographyTextureMetadata metadata;

    /// <summary>
    /// Holds the metadata by reference; image access fails once the weak reference is dead.
    /// </summary>
    internal TopographyTexture(WeakReference imageReference, TopographyTextureMetadata metadata)
    {
        this.imageReference = imageReference;
        this.metadata = metadata;
    }

    /// <summary>
    /// Gets the metadata of this texture.
    /// </summary>
    public TopographyTextureMetadata Metadata => metadata;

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
}
