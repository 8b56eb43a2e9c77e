namespace ContainerApps.AiModels.Data
{
    /// <summary>
    /// Represents a model's minimum image size.
    /// </summary>
    public class MinimumImageSize
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MinimumImageSize"/> class.
        /// </summary>
        /// <param name="width">Input image width.</param>
        /// <param name="height">Input image height.</param>
        public MinimumImageSize(uint width, uint height)
        {
            // Unsigned, so a negative size cannot be held; the parser defaults both values to 1.
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Gets input image width.
        /// </summary>
        public uint Width { get; }

        /// <summary>
        /// Gets input image height.
        /// </summary>
        public uint Height { get; }
    }
}
