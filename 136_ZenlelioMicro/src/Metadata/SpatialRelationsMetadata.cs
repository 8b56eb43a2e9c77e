/*
 * Groups three optional parts of an image's spatial metadata: the pixel-to-stage transform, stack
 * rotation and stack translation. Each part is persisted as a named child element. A null property
 * means the part is absent, and the Has properties just test for null. LoadFromXml sets a part to
 * null when its element is missing, and otherwise loads into the existing instance or a new one.
 * SynchronizeFrom refreshes only the pixel-to-stage transform from an ImageDocument.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Provides spatial-relations metadata of an image.
/// If these metadata are available, other image metadata (<see cref="ImageMetadataStore"/>)
/// are still needed for complete spatial information of the image.
/// </summary>
public class SpatialRelationsMetadata : IXPersistable
{
    public SpatialRelationsMetadata()
    {
    }

    protected SpatialRelationsMetadata([DisallowNull] SpatialRelationsMetadata other)
    {
        if (other is null)
            throw new ArgumentNullException(nameof(other));

        // Each present part is replaced by its Clone result rather than shared by reference;
        // absent parts stay null.
        this.PixelToStageTransform = other.PixelToStageTransform?.Clone();
        this.StackRotation         = other.StackRotation?.Clone();
        this.StackTranslation      = other.StackTranslation?.Clone();
    }

    [MaybeNull]
    public PixelToStageTransformMetadata PixelToStageTransform { get; set; }

    public bool HasPixelToStageTransform
    {
        get { return (PixelToStageTransform != null); }
    }

    [MaybeNull]
    public StackRotationMetadata StackRotation { get; set; }

    public bool HasStackRotation { get { return (this.StackRotation is not null); } }

    [MaybeNull]
    public StackTranslationMetadata StackTranslation { get; set; }

    public bool HasStackTranslation { get { return (this.StackTranslation is not null); } }

    [return: NotNull]
    public virtual SpatialRelationsMetadata Clone()
    {
        return new SpatialRelationsMetadata(this);
    }

    public virtual void LoadFromXml(IXStorage st)
    {
        if (st is null)
            throw new ArgumentNullException(nameof(st));

        var xradStackShapesStorage = st.GetElement("PixelToStageTransform");
        if (xradStackShapesStorage is null)
        {
            this.PixelToStageTransform = null;
        }
        else
        {
            // Loading into an existing instance keeps its extractor and builder factories;
            // PixelToStageTransformMetadata.LoadFromXml replaces only its stored XML.
            var pixelToStageTransform = EnsurePixelToStageTransform();
            pixelToStageTransform.LoadFromXml(xradStackShapesStorage);
        }

        var xradStackRotation = st.GetElement("StackRotation");
        if (xradStackRotation is null)
        {
            this.StackRotation = null;
        }
        else
        {
            var stackRotation = EnsureStackRotationMetadata();
            stackRotation.LoadFromXml(xradStackRotation);
        }

        var xradStackTranslation = st.GetElement("StackTranslation");
        if (xradStackTranslation is null)
        {
            this.StackTranslation = null;
        }
        else
        {
            var stackTranslation = EnsureStackTranslationMetadata();
            stackTranslation.LoadFromXml(xradStackTranslation);
        }
    }

    public virtual void SaveToXml(IXStorage st)
    {
        if (st is null)
            throw new ArgumentNullException(nameof(st));

        st.SaveElementDataOrRemoveElement("PixelToStageTransform", this.PixelToStageTransform);
        st.SaveElementDataOrRemoveElement("StackRotation", this.StackRotation);
        st.SaveElementDataOrRemoveElement("StackTranslation", this.StackTranslation);
    }

    /// <summary>
    /// Extracts image transform properties from the <paramref name="imageDocument"/>
    /// and stores them in <see cref="PixelToStageTransform"/>. 
    /// </summary>
    /// <param name="imageDocument">The ImageDocument whose properties are to analyze.</param>
    /// <returns>
    /// True, if <see cref="PixelToStageTransform"/> has been updated
    /// from the <paramref name="imageDocument"/>.
    /// </returns>
    public virtual bool SynchronizeFrom([DisallowNull] ImageDocument imageDocument)
    {
        // A fresh instance is used only when none exists, and it is assigned only on success, so a
        // failed synchronization leaves a null property null. A null imageDocument makes the
        // called method throw ArgumentNullException, which propagates instead of returning false.
        PixelToStageTransformMetadata xradStackCoords = this.PixelToStageTransform
                                                     ?? new PixelToStageTransformMetadata();

        // Arithmetic, argument and missing-plug-in exceptions from extraction come back as false;
        // any other exception propagates.
        bool ret = xradStackCoords.SynchronizeFrom(imageDocument);

        if (ret)
            PixelToStageTransform = xradStackCoords;

        return ret;
    }

    /// <summary>
    /// Creates the part on demand so that LoadFromXml reuses an object already present instead of
    /// replacing it.
    /// </summary>
    [return: NotNull]
    private PixelToStageTransformMetadata EnsurePixelToStageTransform()
    {
        if (PixelToStageTransform == null)
            PixelToStageTransform = new PixelToStageTransformMetadata();
        return PixelToStageTransform;
    }

    [return: NotNull]
    private StackRotationMetadata EnsureStackRotationMetadata()
    {
        if (this.StackRotation is null)
            this.StackRotation = new StackRotationMetadata();

        return this.StackRotation;
    }

    [return: NotNull]
    private StackTranslationMetadata EnsureStackTranslationMetadata()
    {
        if (this.StackTranslation is null)
            this.StackTranslation = new StackTranslationMetadata();

        return this.StackTranslation;
    }
}
