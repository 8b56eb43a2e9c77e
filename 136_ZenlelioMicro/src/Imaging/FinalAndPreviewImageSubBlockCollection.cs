/*
 * Keeps final and preview sub blocks in one collection, adding previews only where no new final
 * block covers them. MergeWithPreviewSubBlocks holds the write lock while it filters the previews
 * and adds the survivors marked as Preview. Previews that overlap a final block are skipped, and
 * their bounds are remembered in boundsOfOutdatedPreviewBlocks. On the next merge,
 * FilterPreviewSubBlocks drops previews with those bounds and replaces the list.
 * RemovePreviewSubBlocks and InvalidateAll clear previews or every block.
 */
using Microsoft.Extensions.Logging;

using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Imaging;

/// <summary>
/// Specialized sub block collection that allows to merge preview sub blocks with final sub blocks
/// </summary>
public class FinalAndPreviewImageSubBlockCollection : ImageSubBlockCollection
{
    private static readonly ILogger Log = new Logger(typeof(FinalAndPreviewImageSubBlockCollection));

    /// <summary>
    /// Bounds of previews skipped for overlapping a final block, kept from one merge to the next.
    /// </summary>
    private List<SubsetBounds> boundsOfOutdatedPreviewBlocks = [];

    /// <summary>
    /// Removes all preview sub blocks
    /// </summary>
    public void RemovePreviewSubBlocks()
    {
        Remove(b => b.AcquisitionStatus == ImageSubBlockAcquisitionStatus.Preview);
    }

    /// <summary>
    /// Adds the valid preview sub blocks to this collection, ignoring those that overlap already known final sub blocks.
    /// </summary>
    public void MergeWithPreviewSubBlocks(
        ImageSubBlockCollection previewSubBlocks,
        ImageSubBlockCollection? newSubBlocks)
    {
        if (Log.IsTraceEnabled())
        {
            var s = string.Empty;
            foreach (var b in previewSubBlocks)
            {
                // Metadata access is begun before Metadata.IsValid is read, as in
                // FilterPreviewSubBlocks.
                b.BeginImageMetadataAccess();
                s += Environment.NewLine + b.Bounds + "  isValid:" + b.Metadata.IsValid;
            }

            Log.Trace("--- MergeWithPreviewSubBlocks: ---" + s);
        }

        AccessLock.EnterWriteLock();
        try
        {
            // drop invalid and already outdated preview blocks
            previewSubBlocks = FilterPreviewSubBlocks(previewSubBlocks);

            ImageSubBlockCollection newSubBlocksToAnalyze;
            // Without given final blocks, the last N entries of this collection are used, where N
            // is the count of filtered previews. For example, Count 10 with 3 previews takes
            // indices 7 to 9. If the collection is smaller than N, none are taken.
            if (newSubBlocks == null)
            {
                newSubBlocks = new ImageSubBlockCollection();
                var sz1 = Count;
                var sz2 = previewSubBlocks.Count;
                if (sz1 >= sz2)
                {
                    for (var i = sz1 - sz2; i < sz1; i++)
                    {
                        newSubBlocks.Add(this[i]);
                    }
                }
            }

            // Only new final blocks inside the combined bounds of the previews are compared
            // against them.
            newSubBlocksToAnalyze = newSubBlocks.GetSubset(previewSubBlocks.Bounds);

            foreach (var previewSubBlock in previewSubBlocks)
            {
                // The status is set before the overlap check, so skipped previews are also marked
                // Preview.
                previewSubBlock.AcquisitionStatus = ImageSubBlockAcquisitionStatus.Preview;
                var foundMatchingNewSubBlock = newSubBlocksToAnalyze.Any(sb => sb.Bounds.IntersectsWith(previewSubBlock.Bounds));
                if (foundMatchingNewSubBlock)
                {
                    Log.Trace($"MergeWithPreviewSubBlocks: found preview block with already known final block. Ignore " +
                                $"preview block: {previewSubBlock.Bounds}");
                    // Recording these bounds makes FilterPreviewSubBlocks drop the same preview
                    // bounds on the next merge.
                    boundsOfOutdatedPreviewBlocks.Add(previewSubBlock.Bounds);
                    continue;
                }

                Add(previewSubBlock);
                Log.Trace($"MergeWithPreviewSubBlocks: Add preview subBlock: {previewSubBlock.Bounds}");
            }
        }
        finally
        {
            AccessLock.ExitWriteLock();
        }
    }

    internal void InvalidateAll()
    {
        foreach (var subBlock in this)
        {
            // Each block is invalidated before the list is emptied, so no block that was held here
            // stays valid.
            subBlock.Invalidate();
        }

        Clear();
    }

    private ImageSubBlockCollection FilterPreviewSubBlocks(
        ImageSubBlockCollection previewSubBlocks)
    {
        var filteredPreviewSubBlocks = new ImageSubBlockCollection();
        var newBoundsOfOutdatedPreviewBlocks = new List<SubsetBounds>();

        foreach (var previewBlock in previewSubBlocks)
        {
            previewBlock.BeginImageMetadataAccess();
            if (!previewBlock.Metadata.IsValid)
            {
                Log.Trace($"FilterPreviewSubBlocks: Ignore invalid subBlock: {previewBlock.Bounds}");
                continue;
            }

            if (boundsOfOutdatedPreviewBlocks.Any(bounds => bounds.Matches(previewBlock.Bounds)))
            {
                Log.Trace($"FilterPreviewSubBlocks: Ignore preview block found before in final blocks: {previewBlock.Bounds}");
                newBoundsOfOutdatedPreviewBlocks.Add(previewBlock.Bounds);
                continue;
            }

            Log.Trace($"FilterPreviewSubBlocks: Keep/allow preview block: {previewBlock.Bounds}");
            filteredPreviewSubBlocks.Add(previewBlock);
        }

        // Only bounds matched again in this pass survive, so a bound is forgotten after one merge
        // in which no preview matches it.
        boundsOfOutdatedPreviewBlocks = newBoundsOfOutdatedPreviewBlocks;
        return filteredPreviewSubBlocks;
    }
}
