using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Defines an extended sub block decoder interface. 
    /// </summary>
    /// <seealso cref="Zenlelio.Micro.Imaging.Codecs.ISubBlockDecoder" />
    public interface IExtendedSubBlockDecoder : ISubBlockDecoder
    {
        /// <summary>
        /// Initialize a sub block.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="codecParameters">The codec specific parameters.</param>
        void InitializeSubBlock(ImageSubBlock subBlock, object codecParameters);
    }
}
