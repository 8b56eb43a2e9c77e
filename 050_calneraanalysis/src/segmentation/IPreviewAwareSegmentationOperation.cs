using calnera.analysis.core;
using calnera.analysis.imageProcessing.filters;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.preview;
using calnera.ImageAbstraction;
using System;

namespace calnera.analysis.segmentation
{
    /// <summary>
    /// Marked obsolete, so using it raises compiler warnings; new code targets
    /// IPreviewAwareOperation in calnera.analysis.preview.
    /// </summary>
    [Obsolete("Use calnera.analysis.preview.IPreviewAwareOperation instead")]
    public interface IPreviewAwareSegmentationOperation
    {
        System.Drawing.Image GetPreview(PreviewRequest request, IProgressMonitor monitor);
        event EventHandler GeneralSegmentationSettingsChanged;
    }
}
