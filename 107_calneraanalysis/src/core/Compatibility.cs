/*
 * Maps a channel requested by an operation back to the image data that holds it. Each lookup walks
 * the pipeline backwards from the operation before the caller. It searches voxel output ports for
 * the channel id and follows ParentId links into earlier operations until it reaches a root
 * channel. FindMatchingChannel returns the first open voxel storage found on that chain. Failing
 * that, it falls back to the selection operation at pipeline index 0 when that operation's file
 * path and image set id match the request. FindExtent uses the same selection fallback for
 * extents.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.objectstore;
using calnera.ImageAbstraction;

namespace calnera.analysis.core
{
    public static class Compatibility
    {
        /// <summary>
        /// Only the Id of channel is used as the starting point, and the parameter is then reused
        /// as the loop variable. When a hit has a ParentId, the break ends the port loop, so the
        /// search continues with the parent id from the next earlier operation. Example: op 2 holds
        /// c3 with parent c1, op 1 holds c1 with parent c0, and op 0 holds c0 with no parent, so c0
        /// from op 0 is returned. If the owner is not in the pipeline, IndexOf gives -1, startIndex
        /// becomes -2 and the loop is skipped.
        /// </summary>
        internal static ChannelIdentifier ResolveOriginalChannel(this InputPort inputPort, ChannelIdentifier channel)
        {
            string currentChannelId = channel.Id;
            Pipeline pipeline = inputPort.Owner.Pipeline;
            int startIndex = pipeline.IndexOf(inputPort.Owner.Adapter) - 1;

            for (int oi = startIndex; oi >= 0; oi--)
            {
                OperationAdapter oa = pipeline[oi];
                IEnumerable<OutputPort> outputPorts = oa.Operation.OutputPorts.Where(port => port.StorageType == StorageType.Voxel);
                foreach (OutputPort port in outputPorts)
                {
                    channel = port.Extent?.Channels?.FirstOrDefault(ch => ch.Id == currentChannelId);
                    if (channel != null)
                    {
                        if (channel.ParentId == null)
                        {
                            return channel;
                        }
                        else
                        {
                            currentChannelId = channel.ParentId;
                            break;
                        }
                    }
                }
            }
            // Reached when index 0 is passed without finding a root, that is, when the id or one
            // of its parents never appears in an earlier voxel output.
            return null;
        }

        /// <summary>
        /// Result of FindMatchingChannel: the document and image scope that hold the data, and the
        /// channel index within that scope.
        /// </summary>
        public class ImageSetChannel
        {
            public IDocument Document;
            public IImage5D Scope;
            public int Channel;
        }

        /// <summary>
        /// Returns null if any argument is null. With matchScope false, the first open voxel
        /// storage on the parent chain is accepted whatever its scope.
        /// </summary>
        public static ImageSetChannel FindMatchingChannel(Operation operation, IDocument document, IImage5D image, InputId channelId, bool matchScope=true)
        {
            if (operation == null || operation.Pipeline == null || document == null || image == null || channelId == null)
            {
                return null;
            }

            string currentChannelId = channelId.Id;
            Pipeline pipeline = operation.Pipeline;
            int startIndex = pipeline.IndexOf(operation.Adapter) - 1;
            for (int oi = startIndex; oi >= 0; oi--)
            {
                OperationAdapter oa = pipeline[oi];
                IEnumerable<OutputPort> outputPorts = oa.Operation.OutputPorts.Where(port => port.StorageType == StorageType.Voxel);
                foreach (OutputPort port in outputPorts)
                {
                    ChannelIdentifier channel = port.Extent?.Channels?.FirstOrDefault(ch => ch.Id == currentChannelId);
                    if (channel != null)
                    {
                        VoxelStorage storage = port.Storage as VoxelStorage;
                        if (storage != null && !storage.IsClosed && storage.Scope != null)
                        {
                            // Document and Scope are taken from the storage itself, not from the
                            // arguments.
                            if (!matchScope || storage.Scope == image)
                            {
                                return new ImageSetChannel()
                                {
                                    Document = port.Storage.Document,
                                    Scope = port.Storage.Scope,
                                    Channel = channel.ChannelIndex
                                };
                            }
                        }
                        // Whether or not the storage matched, the search continues with the parent
                        // id in earlier operations.
                        if (channel.ParentId != null)
                        {
                            currentChannelId = channel.ParentId;
                            break;
                        }
                        else
                        {
                            // A root channel ends the walk. Setting oi to -1 stops the outer loop
                            // after its decrement, and control falls through to the selection
                            // fallback.
                            oi = -1;
                            break;
                        }
                    }
                }
            }

            // Fallback: the raw image set is used only if the pipeline starts with a selection
            // operation that reads this very file and image set.
            var selectionOperation = GetSelectionOperation(operation.Pipeline);
            if (selectionOperation != null && selectionOperation.FilePath == document.FilePath && selectionOperation.ImageSetId == image.Id)
            {
                Extent extent = selectionOperation.GetPrimaryOutputPort()?.Extent;
                if (extent?.Channels != null)
                {
                    ChannelIdentifier channel = StorageFactory.GetChannelIdentifier(operation.GetPrimaryInputPort(), channelId);
                    if (channel == null)
                    {
                        return null;
                    }
                    // The selection's extent is searched by root channel id, so the input channel
                    // is first resolved to its root before the lookup.
                    ChannelIdentifier originalChannel = ResolveOriginalChannel(operation.GetPrimaryInputPort(), channel);
                    if (originalChannel == null)
                    {
                        return null;
                    }
                    ChannelIdentifier ch = extent.Channels.FirstOrDefault(ch => ch.Id == originalChannel.Id);
                    if (ch != null)
                    {
                        // If the selection has not run yet and its scaling is not 1.0,
                        // ChannelIndex is a position in the selection's Channels list rather than
                        // an image channel. Example: Channels {2, 5} with ChannelIndex 1 give
                        // image channel 5, while an index past the end falls through to null.
                        if (!selectionOperation.Adapter.IsExecuted && selectionOperation.Scaling != 1.0)
                        {
                            // If the input channel cannot be found in the selection, this channel has to be discarded.
                            if (ch.ChannelIndex < 0)
                            {
                                return null;
                            }

                            int[] imageSetChannels = selectionOperation.Channels;
                            if (ch.ChannelIndex < imageSetChannels.Length)
                            {
                                return new ImageSetChannel()
                                {
                                    Document = document,
                                    Scope = image,
                                    Channel = imageSetChannels[ch.ChannelIndex]
                                };
                            }
                        }
                        else
                        {
                            // Otherwise ChannelIndex is used directly as the image channel.
                            return new ImageSetChannel()
                            {
                                Document = document,
                                Scope = image,
                                Channel = ch.ChannelIndex
                            };
                        }
                    }
                }
            }
            return null;
        }

        public static bool IsConnectedToSelection(this InputPort inputPort)
        {
            if (inputPort == null || !inputPort.IsConnected)
            {
                return false;
            }
            // True only if every connected port belongs to an operation with the selection
            // descriptor identifier; All is also true for an empty sequence.
            return inputPort.GetConnectedPorts().All(port => port.Owner.Descriptor.Identifier == "calnera.analysis.selection");
        }

        public static calnera.analysis.impl.SelectionOperation GetSelectionOperation(this Pipeline pipeline)
        {
            if (pipeline == null || pipeline.Count == 0)
            {
                return null;
            }
            // Only the first operation is considered, and null is returned if it is of another
            // type.
            return pipeline[0].Operation as calnera.analysis.impl.SelectionOperation;
        }

        public static Extent FindExtent(Pipeline pipeline, IDocument document, IImage5D image)
        {
            if (pipeline == null || document == null || image == null)
            {
                return null;
            }

            // The first output port in pipeline order whose storage scope equals image wins,
            // whatever its storage type; document is not checked in this pass.
            foreach (OperationAdapter oa in pipeline.Items)
            {
                foreach (OutputPort port in oa.Operation.OutputPorts)
                {
                    if (port.Storage != null && port.Storage.Scope == image)
                    {
                        return port.Extent;
                    }
                }
            }
            var selectionOperation = GetSelectionOperation(pipeline);
            if (selectionOperation != null && selectionOperation.FilePath == document.FilePath && selectionOperation.ImageSetId == image.Id)
            {
                // The fallback returns the extent of the selection's first object storage output,
                // or null if it has none.
                return selectionOperation.OutputPorts.FirstOrDefault(port => port.StorageType == StorageType.Object)?.Extent;
            }
            return null;
        }
    }
}
