using System.Windows;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Class for defining additional hints for image decoders in addition to the normal constructor parameters
    /// </summary>
    public static class DecoderAdditionalData
    {
        /// <summary>
        /// A key that decoders read as a hint; only the text of the key is defined here.
        /// </summary>
        public static readonly string KeepEncoded = "KeepEncoded";
    }
}
