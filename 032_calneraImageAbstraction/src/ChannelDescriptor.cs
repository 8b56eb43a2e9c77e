namespace calnera.ImageAbstraction
{
    /// <summary>
    /// Describes a single channel within a 5D image
    /// </summary>
    public class ChannelDescriptor
    {
        /// <summary>
        /// Zero-based channel index within the image
        /// </summary>
        public int ChannelIndex;

        /// <summary>
        /// Channel display label (name or "Channel #N" if no name set)
        /// </summary>
        public string Label;

        /// <summary>
        /// Takes the index and label as given; it does not check the index against any image.
        /// </summary>
        public ChannelDescriptor(int channelIndex, string label)
        {
            ChannelIndex = channelIndex;
            Label = label;
        }

        /// <summary>
        /// Returns the label, so a list or combo box bound to descriptors shows the channel names.
        /// </summary>
        public override string ToString()
        {
            return Label;
        }
    }
}
