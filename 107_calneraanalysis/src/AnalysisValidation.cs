using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.ImageAbstraction;

namespace calnera.analysis;

/// <summary>
/// Provides utilty methods for validation "Nachladen von Input".
/// </summary>
public static class AnalysisValidation
{
    /// <summary>
    /// Returns the first missing part of the storage as an error; the name only changes the message
    /// wording.
    /// </summary>
    public static OperationResult CheckInputStorage(Storage storage) => CheckStorage("input", storage);

    public static OperationResult CheckOutputStorage(Storage storage) => CheckStorage("output", storage);

    /// <summary>
    /// Checks if the extent is not <see langword="null"/>.
    /// </summary>
    /// <param name="extent"></param>
    /// <returns></returns>
    public static OperationResult CheckExtent(Extent extent) => extent == null ? OperationResult.Error("No extent available") : OperationResult.Ok();

    /// <summary>
    /// MaxT is inclusive, so the upper bound uses &lt;=.
    /// </summary>
    public static bool CheckFrame(IImage5D image, int frame)
    {
        return frame >= 0 && frame <= image.Bounds.MaxT;
    }

    /// <summary>
    /// Plane counts can differ per frame, so the frame is needed to look up the size; the frame
    /// itself is not checked here.
    /// </summary>
    public static bool CheckPlane(IImage5D image, int frame, int plane)
    {
        return plane >= 0 && plane < image.GetSizeZ(frame);
    }

    /// <summary>
    /// Returns <see langword="true"/> if all parameters are filled and the channel is part of the storage's extent.
    /// </summary>
    public static bool CheckChannel(Storage storage, ChannelIdentifier channel)
    {
        // A null storage, extent or channel list gives false rather than throwing.
        return storage?.Extent?.Channels is not null && storage.Extent.Channels.Contains(channel);
    }

    /// <summary>
    /// Checks whether the channels are part of the storage's extent.
    /// </summary>
    public static OperationResult CheckChannels(Storage storage, IEnumerable<ChannelIdentifierWithComponent> channelRange)
    {
        // Duplicate channels are removed, so a channel used with several components is checked
        // only once.
        return CheckChannels(storage, channelRange.Select(ch => ch.Channel).Distinct());
    }

    /// <summary>
    /// Checks whether the channels are part of the storage's extent.
    /// </summary>
    public static OperationResult CheckChannels(Storage storage, IEnumerable<ChannelIdentifier> channelRange)
    {
        // A storage without a channel list fails even when channelRange is empty; with a channel
        // list, an empty range succeeds.
        if (storage?.Extent?.Channels is null)
        {
            return OperationResult.Error("Storage contains no channels");
        }

        // Stops at the first missing channel and names only that one.
        foreach (var channelId in channelRange)
        {
            if (!storage.Extent.Channels.Contains(channelId))
            {
                return OperationResult.Error($"Storage does not contain channel {channelId.Name}");
            }
        }

        return OperationResult.Ok();
    }

    /// <summary>
    /// Checks run in order: storage, extent, document, then scope. Only the first failure is
    /// reported.
    /// </summary>
    private static OperationResult CheckStorage(string name, Storage voxelStorage)
    {
        if (voxelStorage == null)
        {
            return OperationResult.Error($"No {name} storage available");
        }

        if (voxelStorage.Extent == null)
        {
            return OperationResult.Error($"No {name} extent available");
        }

        if (voxelStorage.Document is null)
        {
            return OperationResult.Error($"No {name} document available");
        }

        if (voxelStorage.Scope is null)
        {
            return OperationResult.Error($"No {name} image set available");
        }

        return OperationResult.Ok();
    }
}
