using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Defines a sub-block decoder.
    /// </summary>
    public interface ISubBlockDecoder
    {
        /// <summary>
        /// Initialize a sub block's pixels.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="codecParameters">The codec specific parameters.</param>
        /// <param name="decoderData">The decoder data or <c>null</c>.</param>
        void InitializeSubBlockData(ImageSubBlock subBlock, object codecParameters, object decoderData);

        /// <summary>
        /// Initialize a sub block's pixels.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="codecParameters">The codec specific parameters.</param>
        /// <param name="decoderData">The decoder data or <c>null</c>.</param>
        /// <param name="loaded">Returns <c>true</c> if the pixel data were loaded from file.</param>
        void InitializeSubBlockData(ImageSubBlock subBlock, object codecParameters, object decoderData, out bool loaded);

        /// <summary>
        /// Initialize a sub block's meta data.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="codecParameters">The codec specific parameters.</param>
        void InitializeSubBlockMetadata(ImageSubBlock subBlock, object codecParameters);
    }
}
