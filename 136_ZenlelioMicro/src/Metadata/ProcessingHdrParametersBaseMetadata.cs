using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Processing; HDR (high-dynamic-range) parameters.
    /// </summary>
    public abstract class ProcessingHdrParametersBaseMetadata : MetadataStore
    {
        /// <summary>
        /// Base class for the HDR parameter metadata classes; it adds no members.
        /// </summary>
        protected ProcessingHdrParametersBaseMetadata() { }
    }
}
