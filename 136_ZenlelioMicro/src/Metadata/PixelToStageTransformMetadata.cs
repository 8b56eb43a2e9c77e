using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Services;

using MissingPlugInException = Zenlelio.Micro.Reflection.MissingPlugInException;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Provides access to the pixel-to-stage transformation of an image channel,
/// regardless how it is stored.
/// </summary>
public class PixelToStageTransformMetadata : IXPersistable
{
    /// <summary>
    /// Creates a new instance of <see cref="PixelToStageTransformMetadata"/>.
    /// The instance retrieves the necessary services from the 
    /// <see cref="ApplicationServiceProvider"/>.
    /// </summary>
    public PixelToStageTransformMetadata()
        : this(() => new ExtractRotateFlipScaleEtcTransform(),
               () => new RotateFlipScaleTranslateImplicitScaleBuilder())
    {
    }

    /// <summary>
    /// Both factories are called anew on each use, so every extraction or load gets a fresh
    /// extractor or builder.
    /// </summary>
    internal PixelToStageTransformMetadata([NotNull] Func<IExtractPixelToStageTransform> transformExtractorFactory,
                                           [NotNull] Func<IBuilder<IPixelToStageTransform>> transformLoaderFactory)
    {
        this.transformExtractorFactory = transformExtractorFactory ?? throw new ArgumentNullException(nameof(transformExtractorFactory));
        this.transformLoaderFactory = transformLoaderFactory ?? throw new ArgumentNullException(nameof(transformLoaderFactory));
    }

    /// <summary>
    /// Copy-constructs a new instance of <see cref="PixelToStageTransformMetadata"/>.
    /// </summary>
    /// <param name="other">The instance to copy from.</param>
    /// <exception cref="ArgumentNullException"><paramref name="other"/> is <see langword="null"/>.</exception>
    protected PixelToStageTransformMetadata([DisallowNull] PixelToStageTransformMetadata other)
    {
        if (other == null)
            throw new ArgumentNullException(nameof(other));

        this.transformLoaderFactory = other.transformLoaderFactory;
        this.transformExtractorFactory = other.transformExtractorFactory;

        // The stored XML is cloned so the copy and the original can be changed independently. The
        // factories are shared between them.
        this.xmlData = other.xmlData?.Clone();
    }

    [return: NotNull]
    public virtual PixelToStageTransformMetadata Clone()
    {
        return new PixelToStageTransformMetadata(this);
    }

    /// <summary>
    /// Gets a transform that maps pixel coordinates to stage coordinates.
    /// </summary>
    /// <param name="boundsXy">The pixel coordinates in whose local coordinate system the transformation is to operate.</param>
    /// <param name="scalingXMicron">The pixel size in X dimension in microns.</param>
    /// <param name="scalingYMicron">The pixel size in Y dimension in microns.</param>
    [return: NotNull]
    public Transform GetTransform(Rect boundsXy, double scalingXMicron, double scalingYMicron)
    {
        // The transform is rebuilt from the stored XML on every call. With no XML stored, the
        // builder's defaults apply: no rotation, no flip and no translation.
        IPixelToStageTransform ret = GetPixelToStageTransform();
        return ret.GetTransform(boundsXy, scalingXMicron, scalingYMicron);
    }

    [return: NotNull]
    public Transform GetTransform([NotNull] IImageContainer imageContainer, [MaybeNull] IScalingFinder? scalingFinder = null)
    {
        if (imageContainer == null)
            throw new ArgumentNullException(nameof(imageContainer));

        var actualScalingFinder = scalingFinder ?? ScalingFinder.Default;

        if (!actualScalingFinder.TryGetScalingXy(imageContainer, out double scalingXMicron, out double scalingYMicron))
            throw new ArgumentException($"No valid scaling found in {imageContainer}.",
                                        nameof(imageContainer));

        var bounds = imageContainer.Bounds;
        var boundsAsRect = new Rect(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY);
        return GetTransform(boundsAsRect, scalingXMicron, scalingYMicron);
    }

    public void LoadFromXml(IXStorage st)
    {
        if (st is null)
            throw new ArgumentNullException(nameof(st));

        // Keeps a private copy of the storage, so later changes made through the caller's storage
        // do not affect this instance.
        this.xmlData = st.Clone();
    }

    /// <summary>
    /// Saves the pixel-to-stage transformation into the <paramref name="st"/>.
    /// </summary>
    /// <param name="st">The data to store the pixel-to-stage transformation into.</param>
    /// <exception cref="ArgumentNullException"><paramref name="st"/> is <see langword="null"/>.</exception>
    public void SaveToXml(IXStorage st)
    {
        if (st is null)
            throw new ArgumentNullException(nameof(st));

        // Existing nodes are removed first, so when nothing is stored the target ends up empty
        // rather than keeping stale content.
        st.RemoveNodes();

        if (!(xmlData is null))
            st.MergeAddXmlContent(xmlData);
    }

    public void SetTransform([NotNull] IImageContainer imageContainer,
                             Transform absolutePixelCoordinatesToStageCoordinates)
    {
        if (imageContainer == null)
            throw new ArgumentNullException(nameof(imageContainer));

        if (absolutePixelCoordinatesToStageCoordinates is null)
            throw new ArgumentNullException(nameof(absolutePixelCoordinatesToStageCoordinates));

        // The absolute matrix is made relative to the container bounds before it is parameterized.
        // This throws if the container has no valid scaling or if the matrix does not fit that
        // scaling.
        IPixelToStageTransform transform =
            transformExtractorFactory()
            .CreateTransform(imageContainer, absolutePixelCoordinatesToStageCoordinates.Value);

        SaveTransform(transform);
    }

    public void SetTransformAsRotateFlipScaleTranslateImplicitScale(
        double rotateAngleDegrees, bool flipX, bool flipY, double translateXMicron, double translateYMicron)
    {
        var transform = new RotateFlipScaleTranslateImplicitScale(rotateAngleDegrees, flipX, flipY,
                                                                  translateXMicron, translateYMicron);
        SaveTransform(transform);
    }

    /// <summary>
    /// Extracts image transform properties from the <paramref name="imageDocument"/>
    /// and stores them in this instance. 
    /// </summary>
    /// <param name="imageDocument">The ImageDocument whose properties are to analyze.</param>
    /// <returns>
    /// True, if the stored transform has been updated
    /// from the <paramref name="imageDocument"/>.
    /// </returns>
    public bool SynchronizeFrom([DisallowNull] ImageDocument imageDocument)
    {
        if (imageDocument is null)
            throw new ArgumentNullException(nameof(imageDocument));

        // Only arithmetic, argument and missing-plug-in failures are logged and reported as false.
        // Any other exception propagates, and on failure the stored transform is left unchanged.
        try
        {
            IPixelToStageTransform transform = transformExtractorFactory().ExtractTransform(imageDocument);
            SaveTransform(transform);
            return true;
        }
        catch (Exception ex) when (ex is ArithmeticException ||
                                   ex is ArgumentException ||
                                   ex is MissingPlugInException)
        {
            Logger.WarnFormat("{0} failed: {1}", nameof(SynchronizeFrom), ex);
        }

        return false;
    }

    [return: NotNull]
    private IPixelToStageTransform GetPixelToStageTransform()
    {
        IBuilder<IPixelToStageTransform> builder = transformLoaderFactory();

        if (!(xmlData is null))
        {
            var transformData = xmlData.GetElements(null);
            foreach (var transformElement in transformData)
                builder.LoadFromXml(transformElement);
        }

        IPixelToStageTransform transform = builder.Build();
        return transform;
    }

    [return: NotNull]
    private IXStorage GetXmlData()
    {
        if (this.xmlData is null)
            this.xmlData = new XStorage("PixelToStageTransformMetadata");

        return this.xmlData;
    }

    /// <summary>
    /// The element is opened under the transform's own name, so saving the same kind of transform
    /// again writes over the same element.
    /// </summary>
    private void SaveTransform(IXWritable transform)
    {
        var tagDataShapesCore = GetXmlData();
        var xradData = tagDataShapesCore.OpenElement(transform.GetXmlElementName()
                                                              .LocalName);
        transform.SaveToXml(xradData);
    }

    private readonly Func<IExtractPixelToStageTransform> transformExtractorFactory;
    private readonly Func<IBuilder<IPixelToStageTransform>> transformLoaderFactory;

    [MaybeNull]
    private IXStorage xmlData;

    private static readonly Microsoft.Extensions.Logging.ILogger Logger
        = new Diagnostics.Logger(typeof(PixelToStageTransformMetadata));
}
