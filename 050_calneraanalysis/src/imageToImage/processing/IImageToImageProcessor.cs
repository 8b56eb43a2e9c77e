using System.Linq;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.ImageAbstraction;

namespace calnera.analysis.imageToImage.processing
{
    /// <summary> ImageToImageProcessor
    /// </summary>
    public interface IImageToImageProcessor
    {
        // ==================================================
        // Properties (get, set)
        // ==================================================

        /// <summary>
        /// The input channel to read the image data from.
        /// </summary>
        ChannelIdentifier InputChannel { get; set; }

        /// <summary>
        /// The output channel to write the processed image data to.
        /// </summary>
        ChannelIdentifier OutputChannel { get; set; }
    }
}
