/*
 * Builds the read-only channel view used for previews, choosing its sources from whether the
 * pipeline's first operation has run. If it has not, the selection operation's file is opened
 * read-only with the original extent, and zoomed storage is layered on top when the selection is
 * zoomed. Each requested channel is resolved to the original channel with the same Id. If the
 * first operation has run, its existing outputs are matched instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.ImageAbstraction;

namespace calnera.analysis.intern
{
    internal class PreviewVoxelStorage : InputVoxelStorage
    {
        public PreviewVoxelStorage(InputPort inputPort, IEnumerable<ChannelIdentifier> channels, bool removeOffset)
        {
            if (channels == null || !channels.Any() || channels.Any(ch => ch == null))
                throw new ArgumentException(string.Format("{0} is null or empty.", "channels"));
            // The owner and its pipeline are needed below to read the first operation's state and
            // to find the selection operation.
            if (inputPort == null || inputPort.Owner == null || inputPort.Owner.Pipeline == null)
                throw new ArgumentException("inputPort");

            ChannelIdentifier[] requestedChannels = channels.ToArray();

            if (!inputPort.Owner.Pipeline[0].IsExecuted)
            {
                var selectionOp = inputPort.Owner.Pipeline.GetSelectionOperation();

                // Output port 1 supplies the extent the file is opened with and whose channels are
                // matched by Id; port 0 supplies the selected extent that decides zooming.
                var originalExtent = selectionOp.OutputPorts[1].Extent;
                var selectedExtent = selectionOp.OutputPorts[0].Extent;

                VoxelStorage vs = null;
                try
                {
                    vs = StorageFactory.InternalCreateVoxelStorage(new VoxelStorageCreateParams
                                                    {
                                                        DocumentName = selectionOp.FilePath,
                                                        SourceScopeID = selectionOp.ImageSetId,
                                                        Mode = VoxelStorageCreateMode.OpenReadonly,
                                                    }, originalExtent, null);

                    var s = vs as SelectionVoxelStorage;
                    if (s != null)
                        s.AllowsAccessToExtendedBounds = !selectionOp.CropToBounds && !selectedExtent.IsZoomed;

                    VoxelStorage v2 = vs;
                    if (selectedExtent.IsZoomed)
                        v2 = StorageFactory.CreateZoomedVoxelStorage(vs, selectedExtent);

                    // Every channel is served by v2, the zoomed wrapper when zoomed and otherwise
                    // the opened storage itself.
                    Initialize(inputPort, requestedChannels, removeOffset, channel =>
                    {
                        var originalChannel = inputPort.ResolveOriginalChannel(channel);
                        // A null result makes Initialize throw, which the catch below turns into
                        // closing the opened storage.
                        if (originalChannel == null)
                            return null;
                        originalChannel = originalExtent.Channels.FirstOrDefault(ch => ch.Id == originalChannel.Id);
                        if (originalChannel == null)
                            return null;
                        return new VoxelStorageChannelPair(v2, originalChannel);
                    });
                }
                catch
                {
                    if (vs != null)
                    {
                        // Closes the storage opened above without reverting or saving changes, so
                        // a failed construction does not leave the file open, then rethrows the
                        // original exception.
                        vs.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
                        vs = null;
                    }
                    throw;
                }

                // Set after Initialize so that Close closes the opened storage, and so that the
                // primary storage is the unwrapped one rather than the zoomed wrapper chosen by
                // Initialize.
                m_closePrimaryStorage = true;
                m_primaryStorage = vs;
            }
            else
            {
                Initialize(inputPort, requestedChannels, removeOffset, ch => VoxelStorageChannelPair.FindMatchingVoxelStorage(inputPort, ch));
            }
        }
    }
}
