using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Defines save compression modes.
    /// </summary>
    public enum SaveCompressionMode
    {
        /// <summary>
        /// Uncompressed
        /// </summary>
        Uncompressed = 0,

        /// <summary>
        /// As is
        /// </summary>
        AsIs,

        /// <summary>
        /// Compressed
        /// </summary>
        Compressed,

        /// <summary>
        /// Force compressed
        /// </summary>
        ForceCompressed,

        /// <summary>Compressed without loss of information.</summary>
        Lossless
    }
}
