namespace ContainerApps.AiModels.Data
{
    /// <summary>
    /// Represents a model's channel structure.
    /// </summary>
    public class ChannelInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelInfo"/> class.
        /// </summary>
        /// <param name="pixelTypes">Available pixel types.</param>
        public ChannelInfo(string[] pixelTypes)
        {
            // Stored as given; null is accepted.
            PixelTypes = pixelTypes;
        }

        /// <summary>
        /// Gest the pixel types.
        /// </summary>
        public string[] PixelTypes { get; }
    }
}
