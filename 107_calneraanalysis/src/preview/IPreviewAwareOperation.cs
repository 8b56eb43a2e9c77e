using System;

using calnera.analysis.core;
using calnera.ImageAbstraction;

namespace calnera.analysis.preview
{
    /// <summary>
    /// Operations that can render a live preview of their result.
    /// </summary>
    public interface IPreviewAwareOperation
    {
        bool RequiresAdditionalPlanesFor2DPreview { get; }

        bool SupportsPreviewScaling { get; }

        bool FiltersParts { get; }

        /// <summary>
        /// Raised when preview support may have changed, so the preview layers should be queried
        /// again.
        /// </summary>
        event EventHandler SupportsPreviewAccuracyChanged;

        /// <summary>
        /// Verbose facility for the preview of the operation to provide custom warnings
        /// for the end-user.
        /// The logic to compute the warnings may be implemented in the implementation
        /// of GetPreview() or refereed deeper to a simple function() as each time this implementation
        /// is executed, the preview is generated and will be generated twice in the case
        /// custom warnings are to be generated.
        /// </summary>
        bool HasCustomPreviewWarnings(PreviewRequest previewRequest, out string[] warnings);

        /// <summary>
        /// One description for each layer that GetPreview returns.
        /// </summary>
        PreviewLayerDescription[] PreviewLayers();

        InputPort GetPreviewInputPort();

        bool SupportsPreviewRecoloring { get; }

        PreviewResult GetPreview(PreviewRequest previewRequest, IProgressMonitor monitor);
    }
}
