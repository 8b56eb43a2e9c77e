using System;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Defines codec capabilities.
    /// </summary>
    [Flags]
    public enum CodecCapabilities
    {
        /// <summary>
        /// No capability.
        /// </summary>
        None = 0,

        /// <summary>
        /// Sub blocks can be appended in place.
        /// </summary>
        CanAppendSubBlocksInplace = 1,

        /// <summary>
        /// Metadata can be updated in place.
        /// </summary>
        CanUpdateMetadataInplace = 2,

        /// <summary>
        /// File mapping is supported.
        /// </summary>
        SupportsFileMapping = 4,

        /// <summary>
        /// Incremental reopening is supported.
        /// </summary>
        SupportsIncrementalReopen = 8,
    }
}
