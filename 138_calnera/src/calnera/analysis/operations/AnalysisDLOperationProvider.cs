using calnera.analysis.operations.cellpose;
using calnera.analysis.operations.dl;
using calnera.browser.runtime;

namespace calnera.analysis.operations
{
    /// <summary>
    /// Registers every deep-learning operation this plugin provides; an operation left out here will
    /// not be available. Available only with the Pipelines feature.
    /// </summary>
    [PluginFeature(PluginFeature.Pipelines)]
    public class AnalysisDLOperationProvider : AnalysisExtensionProvider
    {
        public void RegisterAnalysisExtensions(AnalysisExtensionRegistry registry)
        {
            registry.RegisterOperation(typeof(DLSegmentationOperation));
            registry.RegisterOperation(typeof(CellposeSegmentationOperation));
            registry.RegisterOperation(typeof(DeprecatedCellposeSegmentationOperation));
            registry.RegisterOperation(typeof(DLImageToImageOperation));
        }
    }
}
