/*
 * Helpers for voxel storages in the analysis pipeline. The bounds methods return a channel's
 * extended bounds when the storage exposes them through IInternalVoxelStorage, and otherwise the
 * extent's cropped bounds. CopySettings pairs target channels with their parent channels in the
 * source by ParentId, then transfers channel settings and timing. CopyChannelData copies the
 * voxels of each output channel from its parent input channel plane by plane, reporting progress
 * and stopping on cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.analysis.intern;
using calnera.ImageAbstraction;

namespace calnera.analysis.core
{
    public static class VoxelStorageUtil
    {
        public static Bounds4D GetUsableDataBoundsForChannel(this VoxelStorage storage, ChannelIdentifier channel)
        {
            if (storage == null ||channel == null) 
            {
                // Null input gives default(Bounds4D), that is, all-zero bounds.
                return default(Bounds4D);
            }
            var internalStorage = storage as IInternalVoxelStorage;
            if (internalStorage != null && internalStorage.AllowsAccessToExtendedBounds)
            {
                // Extended bounds are per channel, whereas the cropped bounds below apply to every
                // channel alike.
                return internalStorage.GetExtendedBounds(channel);
            }
            return storage.Extent.CroppedBounds;
        }

        public static Bounds4D GetUsableDataBoundsForChannels(this VoxelStorage storage, IEnumerable<ChannelIdentifierWithComponent> channels)
        {
            if (channels == null) { return default; }
            // Only the channels matter, so several components of one channel count once.
            var channelsWithoutDuplicates = channels.Select((c) => c.Channel).Distinct().ToArray();
            return GetUsableDataBoundsForChannels(storage, channelsWithoutDuplicates);
        }

        public static Bounds4D GetUsableDataBoundsForChannels(this VoxelStorage storage, IEnumerable<ChannelIdentifier> channels)
        {
            // channels is enumerated more than once, by Any, First and Skip.
            if (storage == null || channels == null || !channels.Any()) { return default; }
            var internalStorage = storage as IInternalVoxelStorage;
            if (internalStorage != null && internalStorage.AllowsAccessToExtendedBounds)
            {
                var result = internalStorage.GetExtendedBounds(channels.First());
                foreach (var channel2 in channels.Skip(1))
                {
                    var channelBounds = internalStorage.GetExtendedBounds(channel2);
                    // Each further channel's bounds narrow the result by intersection, leaving the
                    // region usable by every channel.
                    result = Bounds4D.Intersect(result, channelBounds);
                }
                return result;
            }
            return storage.Extent.CroppedBounds;
        }



        public static void CopySettings(this VoxelStorage target, VoxelStorage source)
        {
            List<ChannelIdentifier> chInTarget = new List<ChannelIdentifier>();
            List<ChannelIdentifier> chInSource = new List<ChannelIdentifier>();

            foreach (var targetChannel in target.Extent.Channels)
            {
                // A target channel is paired with the source channel that its ParentId points to.
                var sourceChannel = source.Extent.Channels.FirstOrDefault(s => s.Id == targetChannel.ParentId);
                if (sourceChannel == null)
                {
                    // Unpaired channels only get their own name, and their gradient if one is set,
                    // written back into their current settings.
                    var targetSettings = target.GetChannelSettings(targetChannel);
                    targetSettings.Name = targetChannel.Name;
                    if (targetChannel.Gradient != null)
                      targetSettings.Gradient = targetChannel.Gradient;

                    target.SetChannelSettings(targetChannel, targetSettings);
                }
                else
                {
                    chInTarget.Add(targetChannel);
                    chInSource.Add(sourceChannel);
                }
            }

            CopySettings(target, chInTarget.ToArray(), source, chInSource.ToArray());
        }

        public static void CopySettings(VoxelStorage target, ChannelIdentifier[] targetChannels, VoxelStorage source, ChannelIdentifier[] sourceChannels)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (target.IsReadOnly)
            {
                // can't copy
                return;
            }

            // Per-frame times are copied only when the source frames are not equidistant;
            // otherwise the start time and interval are copied to the target scope.
            bool copyFrameTimes = !source.HasEquidistantFrames;

            // see if storages have properties to copy
            if (!copyFrameTimes)
            {
                var targetBounds = target.Extent.CroppedBounds;
                // Skipped when the target has no time frames.
                if (targetBounds.SizeT > 0)
                {
                    target.Scope.SetStartTime(source.Scope.GetStartTime());
                    target.Scope.SetEquidistantTime(source.Scope.GetEquidistantTime());
                }
            }

            // Channels are paired by position, and extra entries in the longer array are ignored.
            int numberOfChannels = Math.Min(sourceChannels.Length, targetChannels.Length);

            for (int i = 0; i < numberOfChannels; i++)
            {
                var sourceChannel = sourceChannels[i];
                var targetChannel = targetChannels[i];

                var settings = source.GetChannelSettings(sourceChannel);

                // The target keeps its own channel name.
                settings.Name = targetChannel.Name;

                target.SetChannelSettings(targetChannel, settings);
            }

            // cropping needs to be taken into account
            for (int sourceT = source.Extent.CroppedBounds.T1, targetT = target.Extent.CroppedBounds.T1; targetT <= target.Extent.CroppedBounds.T2; sourceT++, targetT++)
            {
                // Source frames are read from the source's cropped T1 onward, in step with the
                // target. Example: source T1 3 and target T1..T2 0..2 copy the times of source
                // frames 3, 4 and 5. The loop still runs, doing nothing, when times are not
                // copied.
                if (copyFrameTimes)
                {
                    target.SetFrameTime(targetT, source.GetFrameTime(sourceT));
                }
            }
        }

        public static bool CopyChannelData(VoxelStorage inputStorage, VoxelStorage outputStorage, IProgressMonitor monitor)
        {
            ChannelIdentifier[] resultsChannelIdentifiers = outputStorage.Extent.Channels;

            // Each output channel reads from the input channel whose Id equals its ParentId; First
            // throws InvalidOperationException if no such input channel exists.
            ChannelIdentifier[] channelIdentifiers = resultsChannelIdentifiers.Select((outCh) => inputStorage.Extent.Channels.First((inCh) => outCh.ParentId == inCh.Id)).ToArray();

            var inputBounds = inputStorage.Extent.CroppedBounds;
            var outputBounds = outputStorage.Extent.CroppedBounds;

            var filter = new CopyImageFilter(inputStorage, channelIdentifiers, inputBounds.Bounds2D, inputBounds.Bounds2D, outputStorage, resultsChannelIdentifiers, outputBounds.Bounds2D, null);

            // One progress unit per plane: for example, 3 time points and 10 z slices give 30
            // units.
            int totalFrames = outputStorage.Extent.CroppedBounds.SizeT * outputStorage.Extent.CroppedBounds.SizeZ;
            monitor.BeginTask("copy voxel result", totalFrames);

            // Input indices start at the input's cropped T1 and Z1 and advance with the output,
            // whose bounds set how many planes are copied.
            for (int inputT = inputBounds.T1, outputT = outputBounds.T1; outputT <= outputBounds.T2; inputT++, outputT++)
            {
                for (int inputZ = inputBounds.Z1, outputZ = outputBounds.Z1; outputZ <= outputBounds.Z2; inputZ++, outputZ++)
                {
                    var subMonitor = new SubProgressMonitor(monitor, 1);
                    filter.Run(inputT, inputZ, outputT, outputZ, subMonitor);
                    // On cancellation the method returns false at once, without marking the
                    // sub-task done.
                    if (subMonitor.IsCanceled)
                    {
                        return false;
                    }       
                                        
                    subMonitor.Done();
                }
            }
            return true;
        }
    }
}
