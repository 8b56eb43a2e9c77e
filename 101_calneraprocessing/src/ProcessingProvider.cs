/*
 * Registers this provider's one descriptor, the multary averaging image-to-image filter, into the
 * given registry.
 */
#nullable enable

using calnera.processing.impl;

namespace calnera.processing;

public class ProcessingProvider : IProcessingObjectProvider
{
    /// <inheritdoc />
    public void RegisterProcessingObjects(ProcessingRegistry registry)
    {
        registry.RegisterProcessingObjectDescriptor(new MultaryAvgImageToImageFilterDescriptor());
    }
}
