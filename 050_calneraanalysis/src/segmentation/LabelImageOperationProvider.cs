/*
 * Registers the label image segmentation operation as the single extension this provider adds to
 * the registry.
 */
using calnera.analysis.segmentation.operations;

namespace calnera.analysis.segmentation
{
    public class LabelImageOperationProvider : AnalysisExtensionProvider
    {
        #region AnalysisExtensionProvider Methods

        public void RegisterAnalysisExtensions(AnalysisExtensionRegistry analysisRegistry)
        {
            analysisRegistry.RegisterOperation(typeof(LabelImageSegmentationOperation));
        }

        #endregion
    }
}
