using System.Collections.Generic;

namespace ContainerApps.AiModels.Data
{
    /// <summary>
    /// Represents a model's channel structure.
    /// </summary>
    public class ChannelStructure
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelStructure"/> class.
        /// </summary>
        /// <param name="channels">Channel informations.</param>
        public ChannelStructure(List<ChannelInfo> channels)
        {
            // The list is kept by reference, so later changes by the caller show through.
            Channels = channels;
        }

        /// <summary>
        /// Gets an empty <see cref="ChannelStructure"/> object.
        /// </summary>
        public static ChannelStructure Empty => new ChannelStructure(new List<ChannelInfo>());

        /// <summary>
        /// Gets the channels.
        /// </summary>
        public List<ChannelInfo> Channels { get; }
    }
}
