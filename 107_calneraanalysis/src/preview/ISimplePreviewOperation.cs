/*
 * Declares one method that returns an Image for a PreviewRequest.
 */
using System.Drawing;
using calnera.ImageAbstraction;

namespace calnera.analysis.preview
{
    public interface ISimplePreviewOperation
    {
        Image GetPreview(PreviewRequest request, IProgressMonitor monitor);
    }
}
