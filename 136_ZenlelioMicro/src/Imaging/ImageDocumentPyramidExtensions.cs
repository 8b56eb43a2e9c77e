using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Microsoft.Extensions.Logging;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Imaging.Abstractions.Metadata;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging;

/// <summary>
/// Extensions methods for the helping in handling the pyramid image hierarchies.
/// </summary>
public static class ImageDocumentPyramidExtensions
{
    /// <summary>
    /// Within a image document all sub blocks that are part of image pyramid definition or are down scaled images are deleted.
    /// </summary>
    /// <param name="imageDocument">The image document which is modified</param>
    /// <param name="removeMultiSubblock">Defines whether pyramid subblocks of the multi subblock pyramid should be removed.</param>
    /// <param name="removeSingleSubblock">Defines whether pyramid subblocks of the single subblock pyramid should be removed.</param>
    /// <param name="removePyramidMetaData">Defines whether the pyramid metadata should be removed.</param>
    public static void RemovePyramidSubblocks(this ImageDocument imageDocument, bool removeMultiSubblock = true,
        bool removeSingleSubblock = true, bool removePyramidMetaData = true)
    {
        // A block goes when its pyramid type is selected, and plain downscaled blocks (no pyramid
        // type) always go regardless of the flags.
        imageDocument.SubBlocks.Remove(blk =>
            blk.PyramidType == PyramidType.MultiSubblock && removeMultiSubblock ||
            blk.PyramidType == PyramidType.SingleSubblock && removeSingleSubblock ||
            blk.PyramidType == PyramidType.None && blk.IsDownscaled);

        if (removePyramidMetaData)
        {
            RemovePyramidMetadata(imageDocument);
        }
    }

    /// <summary>
    /// Removes the pyramid information from all scenes in the metadata of the image document.
    /// </summary>
    /// <param name="imageDocument">The image document which is modified</param>
    public static void RemovePyramidMetadata(this ImageDocument imageDocument)
    {
        // Every level of the metadata chain is optional; if any is missing there are no scene
        // pyramid entries to clear and nothing happens.
        if (imageDocument.Metadata.HasInformation &&
            imageDocument.Metadata.Information.HasImage &&
            imageDocument.Metadata.Information.Image.HasDimensions &&
            imageDocument.Metadata.Information.Image.Dimensions.HasS &&
            imageDocument.Metadata.Information.Image.Dimensions.S.HasScenes)
        {
            foreach (var scene in imageDocument.Metadata.Information.Image.Dimensions.S.Scenes)
            {
                if (scene.HasPyramidInfo)
                {
                    scene.PyramidInfoMetadata = null;
                }
            }
        }
    }

    /// <summary>
    /// Returns true if the image document has a pyramid, false otherwise.
    /// </summary>
    public static bool HasImagePyramid([DisallowNull] this ImageDocument imgDoc)
    {
        ImageSubBlock[] subBlocks = imgDoc.SubBlocks.GetArray();
        // Downscaled blocks count even without a pyramid type, matching what
        // RemovePyramidSubblocks deletes.
        return subBlocks.Any(subBlock => subBlock.PyramidType != PyramidType.None || subBlock.IsDownscaled);
    }

    /// <summary>
    /// Returns true if the image document has a multi subblock image pyramid, false otherwise.
    /// </summary>
    public static bool HasMultiSubblockImagePyramid(this ImageDocument image)
    {
        ImageSubBlock[] subBlocks = image.SubBlocks.GetArray();
        return subBlocks.Any(
            subBlock => subBlock.PyramidType == PyramidType.MultiSubblock);
    }

    /// <summary>
    /// Returns true, if the image document has any down scaled sub blocks.
    /// </summary>
    public static bool HasAnyDownscaledSubBlocks(this ImageDocument image)
    {
        return image.SubBlocks.GetArray().Any(subBlock => subBlock.IsDownscaled);
    }

    /// <summary>
    /// Returns true if the size of the image document is large enough to generate a pyramid.
    /// </summary>
    public static bool CanHavePyramid(this ImageDocument imgDoc)
    {
        return IsLargeEnough(imgDoc);
    }

    /// <summary>
    /// Sets the state of the metadata property NeedsPyramidRecalculation. The state can be
    /// accessed by GetPyramidRecalculationNeeded.
    /// </summary>
    /// <param name="imageDocument">The image document</param>
    /// <param name="newState">If true, the value will be set, otherwise deleted.</param>
    public static void SetPyramidRecalculationNeeded(this ImageDocument imageDocument, bool newState = true)
    {
        // The flag is stored as "True"/"False" with invariant culture, so passing false keeps the
        // attribute with value "False" instead of deleting it; readers must parse the value, not
        // test for presence.
        imageDocument.Metadata.CustomAttributes[NeedsPyramidRecalculation] = newState.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns the state stored in the metadata property NeedsPyramidRecalculation. If the
    /// attribute doesn't exist false will be returned.
    /// </summary>
    /// <param name="imageDocument">The image document to check</param>
    /// <returns>State value stored in the metadata</returns>
    public static bool GetPyramidRecalculationNeeded([DisallowNull] this ImageDocument imageDocument)
    {
        // A missing attribute yields null here and so reads as false; an unparsable value also
        // falls back to false.
        object? metadataItem = imageDocument.Metadata.CustomAttributes[NeedsPyramidRecalculation];
        if (metadataItem != null)
        {
            bool result = PropertyConverter.GetBooleanFromString(metadataItem.ToString(), false);
            return result;
        }

        return false;
    }

    /// <summary>
    /// The metadata attribute NeedsPyramidRecalculation is checked whether to
    /// remove existing pyramid.
    /// </summary>
    /// <param name="imageDocument">The image document to check</param>
    public static void RemoveExistingInvalidPyramid(ImageDocument imageDocument)
    {
        if (imageDocument is null)
        {
            throw new ArgumentNullException(nameof(imageDocument));
        }

        // Removal runs first, then the flag is cleared and listeners are notified, so a single
        // call both drops the stale pyramid and marks it handled.
        if (imageDocument.GetPyramidRecalculationNeeded())
        {
            imageDocument.RemovePyramidSubblocks();
            imageDocument.SetPyramidRecalculationNeeded(false);
            imageDocument.RaiseDataChanged();
        }
    }

    public const string NeedsPyramidRecalculation = "NeedsPyramidRecalculation";

    /// <summary>
    /// A base is large enough if either side exceeds the pixel limit or its M size exceeds the tile
    /// limit, e.g. 5000 x 100 passes with the default 4096. Limits are exclusive: exactly 4096 does
    /// not pass. With no options service registered, nothing is considered large enough.
    /// </summary>
    private static bool IsLargeEnough(SubsetBounds bounds)
    {
        if (ApplicationServiceProvider.Instance.TryGetService<IPyramidHandlerOptionsService>() is { } options)
        {
            return bounds.SizeX > options.LowerLimitPixelSide || bounds.SizeY > options.LowerLimitPixelSide || bounds.SizeM > options.LowerLimitTileCount;
        }

        return false;
    }

    /// <summary>
    /// Pyramids are judged per B and per S index, so each combination is checked as its own base
    /// image.
    /// </summary>
    private static readonly ImageDimension[] SplitDimensions = [ImageDimension.B, ImageDimension.S];

    private static IEnumerable<ImageAccessor> GetPyramidBases(ImageDocument doc)
    {
        IEnumerable<ImageAccessor> current = [doc.CreateAccessor()];
        // Only dimensions valid in the document bounds are split; splits chain, so B=2 and S=3
        // give up to six bases.
        foreach (ImageDimension dim in SplitDimensions.Where(doc.Bounds.GetValid))
        {
            // Deferred: the split runs lazily, so Any in IsLargeEnough stops at the first base
            // that passes.
            current = current.SelectMany(img => Split(img, dim));
        }

        return current;
    }

    private static bool IsLargeEnough(ImageDocument doc)
    {
        IEnumerable<ImageAccessor> pyramidBases = GetPyramidBases(doc);
        return pyramidBases.Any(img => IsLargeEnough(img.Bounds));
    }

    private static IEnumerable<ImageAccessor> Split(ImageAccessor img, ImageDimension imageDimension)
    {
        SubsetBounds bounds = img.Bounds;
        foreach (var i in Enumerable.Range(bounds.GetStart(imageDimension), bounds.GetSize(imageDimension)))
        {
            SubsetBounds newBounds = bounds.Clone();
            newBounds.SetStart(imageDimension, i);
            newBounds.SetSize(imageDimension, 1);

            // The query uses scale 1, so only full-resolution blocks define the extent of each
            // slice.
            ImageSubBlockCollection coll = img.GetSubBlocks(newBounds, 1d, 0.005);
            SubsetBounds coBounds = coll.GetBounds();
            // Clipping to the slice keeps a block that spans several indices from enlarging this
            // base.
            coBounds.Intersect(newBounds);

            // Indices with no blocks yield no base, so gaps in B or S are skipped.
            if (coBounds.GetTotalSize() != 0)
            {
                yield return img.CreateAccessor(coBounds);
            }
        }
    }
}
