using System.IO;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Encodes a sub block into a stream.
    /// </summary>
    /// <param name="subBlock">The sub block.</param>
    /// <param name="compression">The compression.</param>
    /// <param name="level">The compression level.</param>
    /// <returns>The encoded data stream.</returns>
    public delegate Stream SubBlockEncoder(ImageSubBlock subBlock, ZisRawCompression compression, int level);
}
