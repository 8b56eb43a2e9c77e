/*
 * Holds the background-subtraction dialog's choices: the source storage, a zoomed preview storage,
 * a per-channel input/output mapping with an action, the output mode and target, and the method
 * settings. Two computed properties scan Channels for entries whose action is Correct.
 */
using calnera.ImageAbstraction;
using calnera.analysis.core;
using System.Collections.Generic;

namespace calnera.analysis.binaryImageToImage.operations
{
    public class BackgroundSubtractionDialogSettings
    {
        public VoxelStorage Input;

        /// <summary>
        /// The preview job takes its processing extent from this storage.
        /// </summary>
        public VoxelStorage ZoomedInput;

        /// <summary>
        /// The preview job reads InputChannel from each entry in list order.
        /// </summary>
        public List<ChannelSettings> Channels;

        /// <summary>
        /// Returns the first entry in list order whose action is Correct; returns null if the list
        /// is null or has no such entry.
        /// </summary>
        public ChannelSettings FirstCorrectedChannel
        {
            get
            {
                if (Channels == null)
                    return null;

                foreach (ChannelSettings channel in Channels)
                {
                    if (channel.Action == ChannelAction.Correct)
                        return channel;
                }

                return null;
            }
        }

        /// <summary>
        /// Counts the entries whose action is Correct; returns 0 when the list is null.
        /// </summary>
        public int CorrectedChannelCount
        {
            get
            {
                if (Channels == null)
                    return 0;

                int c = 0;
                foreach (ChannelSettings channel in Channels)
                {
                    if (channel.Action == ChannelAction.Correct)
                        ++c;
                }

                return c;
            }
        }

        public BackgroundSubtractionOutputMode Mode { get; set; }

        public IDocument OutputDocument { get; set; }

        public string NewTargetScopeName { get; set; }

        public string ExistingTargetScopeId { get; set; }

        public BackgroundCorrectionSettings MethodSettings { get; set; }
    }

    public class ChannelSettings
    {
        /// <summary>
        /// A new entry defaults to correcting channel 0 into output channel 0.
        /// </summary>
        public int InputChannel { get; set; } = 0;

        public int OutputChannel { get; set; } = 0;

        public ChannelAction Action { get; set; } = ChannelAction.Correct;
    }
}
