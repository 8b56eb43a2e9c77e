/*
 * Holds one channel's background-subtraction choices (channel index, custom value, sigma, action)
 * and reads its method settings from the parent model; ToSettings passes on only the channel index
 * and the action.
 */
using calnera.analysis.binaryImageToImage.operations;

namespace calnera.analysis.imagefilter.ui.background
{
    public class BackgroundSubtractionChannel
    {
        private BackgroundSubtractionModel m_parent;

        public int Channel;
        public double CustomValue;
        public double Sigma;
        public ChannelAction Action = ChannelAction.Keep;

        public BackgroundSubtractionChannel(BackgroundSubtractionModel parent, int channel)
        {
            m_parent = parent;
            Channel = channel;
            // New channels start with CustomValue 128, while Sigma starts at 0.
            CustomValue = 128;
        }

        /// <summary>
        /// Reads through m_parent on each access, so the parent given to the constructor must not
        /// be null.
        /// </summary>
        public BackgroundCorrectionSettings MethodSettings => m_parent.MethodSettings;

        public ChannelSettings ToSettings() => new ChannelSettings()
        {
            InputChannel = Channel,
            Action = Action,
        };
    }
}
