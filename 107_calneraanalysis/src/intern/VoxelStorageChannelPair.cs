using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.intern
{
    /// <summary>
    /// This class encapsulates the mapping between a channel and the associated VoxelStorage.
    /// </summary>
    internal class VoxelStorageChannelPair
    {
        public core.VoxelStorage Storage { get; }
        public core.ChannelIdentifier Channel { get; }
        /// <summary>
        /// True when any of the four offsets is non-zero, so callers can skip the offset arithmetic
        /// when all are zero.
        /// </summary>
        public bool HasOffset { get; private set; }
        public int OffsetX { get; private set; }
        public int OffsetY { get; private set; }
        public int OffsetZ { get; private set; }
        public int OffsetT { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VoxelStorageChannelPair"/> class.
        /// </summary>
        /// <param name="storage">The storage.</param>
        /// <param name="channel">The channel.</param>
        public VoxelStorageChannelPair(core.VoxelStorage storage, core.ChannelIdentifier channel)
        {
            Storage = storage;
            Channel = channel;
        }

        public void SetOffsets(int offsetX, int offsetY, int offsetZ, int offsetT)
        {
            OffsetX = offsetX;
            OffsetY = offsetY;
            OffsetZ = offsetZ;
            OffsetT = offsetT;
            // Recomputed on every call, so setting all offsets back to zero clears the flag again.
            HasOffset = offsetX != 0 || offsetY != 0 || offsetZ != 0 || offsetT != 0;
        }

        /// <summary>
        /// Walks the pipeline backwards from the step just before the owner of the port, so the
        /// nearest earlier step that produces the channel wins.
        /// </summary>
        public static VoxelStorageChannelPair GetVoxelStorage(core.InputPort inputPort, core.ChannelIdentifier channel)
        {
            // get the pipeline containing this operation
            core.Pipeline pipeline = inputPort.Owner.Pipeline;

            // look for voxel storages with the source channel in all predecessors nodes
            for (int i = pipeline.IndexOf(inputPort.Owner.Adapter) - 1; i >= 0; i--)
            {
                // get all VoxelStorages in this operation's output ports
                IEnumerable<core.OutputPort> outPutPorts = pipeline[i].Operation.OutputPorts.Where(port => port.StorageType == core.StorageType.Voxel);

                foreach (core.OutputPort outPort in outPutPorts)
                {
                    // check the voxel storage for our channel
                    core.ChannelIdentifier deriveChannel = outPort.Extent?.Channels?.FirstOrDefault(ch => ch.Id == channel.Id);
                    // Channels are matched by Id only; the returned pair carries the identifier
                    // from the producing port, not the one passed in.
                    if (deriveChannel != null)
                    {
                        // A port that lists the channel but has no voxel storage attached is
                        // skipped, and the search goes on with the next port or the next earlier
                        // step.
                        if (outPort.Storage is core.VoxelStorage storage)
                        {
                            return new VoxelStorageChannelPair(storage, deriveChannel);
                        }
                    }
                }
            }

            // Null when no earlier step exposes the channel in a voxel storage, including when the
            // owner is the first step.
            return null;
        }

        /// <summary>
        /// Searches a voxel storage which SOURCE channel name is compatible with the previous operator's output channel name.
        /// <para>This can happen in some operators like aligned averaging, which output a different channel name as than their input ports.</para>
        /// </summary>
        public static VoxelStorageChannelPair FindMatchingVoxelStorage(core.InputPort inputPort, core.ChannelIdentifier channel)
        {
            core.Pipeline pipeline = inputPort.Owner.Pipeline;

            // The Id being searched for can change during the walk; it follows the ParentId chain.
            string currentChannelId = channel.Id;

            for (int i = pipeline.IndexOf(inputPort.Owner.Adapter) - 1; i >= 0; i--)
            {
                var outPort = pipeline[i].Operation.OutputPorts.Where(port => port.StorageType == core.StorageType.Voxel);

                foreach (core.OutputPort oport in outPort)
                {
                    // This reassigns the channel parameter, so after the loop it no longer refers
                    // to the caller's channel.
                    channel = oport.Extent?.Channels?.FirstOrDefault(ch => ch.Id == currentChannelId);

                    if (channel != null)
                    {
                        // The first port along the chain that actually holds voxel data ends the
                        // search.
                        if (oport.Storage is core.VoxelStorage storage)
                        {
                            return new VoxelStorageChannelPair(storage, channel);
                        }

                        // A matching channel with no storage and no parent ends the chain, so
                        // further steps are not searched.
                        if (channel.ParentId == null)
                        {
                            return null;
                        }

                        // From here on, earlier steps are searched for the parent Id instead, and
                        // the break skips the remaining ports of this step.
                        currentChannelId = channel.ParentId;
                        break;
                    }
                }
            }
            return null;
        }
    }
}
