/*
 * Turns a pixel-to-stage matrix into a rotate/flip/translate description whose pixel size comes
 * from the image metadata. Both public entry points feed the private CreateTransform a deferred
 * matrix source. CreateTransform shifts a caller-given absolute-pixel matrix to the container's
 * bounds origin, and ExtractTransform asks the matrix extractor to read one from an ImageDocument.
 * The shared path first checks for valid X and Y scaling, only then evaluates the matrix, and
 * passes scaling, bounds size and matrix to the parameterizer. By default the extractor is
 * resolved from the application service provider on first use, not at construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Services;

namespace Zenlelio.Micro.Metadata;

internal class ExtractRotateFlipScaleEtcTransform : IExtractPixelToStageTransform
{
    /// <summary>
    /// Wrapping the service lookup in the lazy class means constructing this object never fails for
    /// a missing plug-in. The MissingPlugInException surfaces only when ExtractTransform first
    /// needs the extractor.
    /// </summary>
    public ExtractRotateFlipScaleEtcTransform()
        : this(new LazyExtractPixelToStageTransformMatrix(GetMatrixExtractorFromServiceProvider), ScalingFinder.Default)
    {
    }

    public ExtractRotateFlipScaleEtcTransform([NotNull] IExtractPixelToStageTransformMatrix extractMatrix,
                                              [NotNull] IScalingFinder scalingFinder)
    {
        this.extractMatrix = extractMatrix ?? throw new ArgumentNullException(nameof(extractMatrix));
        this.scalingFinder = scalingFinder ?? throw new ArgumentNullException(nameof(scalingFinder));
    }

    public IPixelToStageTransform CreateTransform([NotNull] IImageContainer imageDocument,
                                                  Matrix absolutePixelCoordinatesToStageCoordinates)
    {
        // The lambda reads imageDocument.Bounds only after the private overload's null check, so a
        // null container yields ArgumentNullException rather than a NullReferenceException.
        return CreateTransform(imageDocument,
                               () => ToRelative(absolutePixelCoordinatesToStageCoordinates, imageDocument.Bounds));
    }

    /// <remarks>Calls IExtractPixelToStageTransformMatrix.ExtractTransform.</remarks>
    public IPixelToStageTransform ExtractTransform([DisallowNull] ImageDocument imageDocument)
    {
        return CreateTransform(imageDocument, () => extractMatrix.ExtractTransform(imageDocument));
    }

    [return: NotNull]
    private static IExtractPixelToStageTransformMatrix GetMatrixExtractorFromServiceProvider()
    {
        var service = ApplicationServiceProvider.Instance.TryGetService<IFactoryService<IExtractPixelToStageTransformMatrix>>();
        if (service is null)
            throw new Reflection.MissingPlugInException(
                $"Failed to find service of type {typeof(IFactoryService<IExtractPixelToStageTransformMatrix>)}.");

        return service.CreateInstance();
    }

    /// <summary>
    /// Prepending a translation by the bounds start moves relative pixel p to p + start before the
    /// absolute matrix applies. Example: bounds starting at (100, 50) make relative pixel (0, 0)
    /// land where absolute pixel (100, 50) did.
    /// </summary>
    private static Matrix ToRelative(Matrix fromAbsolutePixelCoordinates,
                                     [DisallowNull] SubsetBounds containerBounds)
    {
        Matrix m = fromAbsolutePixelCoordinates;
        m.TranslatePrepend(containerBounds.StartX, containerBounds.StartY);
        return m;
    }

    [return: NotNull]
    private IPixelToStageTransform CreateTransform([NotNull] IImageContainer imageDocument,
                                                   [NotNull] Func<Matrix> getMatrix)
    {
        if (imageDocument == null)
            throw new ArgumentNullException(nameof(imageDocument));

        // Scaling is checked before getMatrix runs, so an image without valid scaling fails with
        // ArgumentException without triggering the matrix extractor or its service lookup.
        if (!scalingFinder.TryGetScalingXy(imageDocument, out double scalingXMicron, out double scalingYMicron))
            throw new ArgumentException($"{nameof(imageDocument)} does not contain valid scaling information.",
                                        nameof(imageDocument));

        var relativeMatrix = getMatrix();

        // Only the bounds size is used here, because the bounds start is already folded into the
        // relative matrix.
        SubsetBounds bounds = imageDocument.Bounds.Clone();
        Size sizePixels = new Size(bounds.SizeX, bounds.SizeY);

        var parameterizer = new RotateFlipScaleTranslateImplicitScaleParameterizer();
        RotateFlipScaleTranslateImplicitScale ret =
            parameterizer.Parameterize(scalingXMicron, scalingYMicron, sizePixels, relativeMatrix);
        return ret;
    }

    private readonly IExtractPixelToStageTransformMatrix extractMatrix;
    private readonly IScalingFinder scalingFinder;

    private sealed class LazyExtractPixelToStageTransformMatrix : IExtractPixelToStageTransformMatrix
    {
        public LazyExtractPixelToStageTransformMatrix(Func<IExtractPixelToStageTransformMatrix> createCore)
        {
            // A Lazy<T> built from a factory runs it once in thread-safe mode, and an exception
            // from the factory is cached and rethrown on every later Value access.
            this.lazyInstance = new Lazy<IExtractPixelToStageTransformMatrix>(createCore);
        }

        public Matrix ExtractTransform([DisallowNull] ImageDocument imageDocument)
        {
            return lazyInstance.Value.ExtractTransform(imageDocument);
        }

        private readonly Lazy<IExtractPixelToStageTransformMatrix> lazyInstance;
    }
}
