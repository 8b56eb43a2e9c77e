namespace calnera.browser
{
    public partial class ColorSettingsEventArgs
    {
        /// <summary>Whether the change concerns the channel (a change of all channels concerns every one).</summary>
        public bool IsChannelChanged(int channel)
        {
            return Channel == ALL_CHANNELS || Channel == channel;
        }
    }
}
