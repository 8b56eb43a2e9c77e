using System.Reflection;

namespace calnera.analysis
{
    /// <summary>
    /// Extensibility point to let analysis core know about plugin specific operations.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class AnalysisCorePlugin : AnalysisExtensionProvider
    {
        /// <summary>
        /// Registers the built-in operations in the registry passed in by the analysis core.
        /// </summary>
        void AnalysisExtensionProvider.RegisterAnalysisExtensions(AnalysisExtensionRegistry analysisRegistry)
        {
            analysisRegistry.RegisterOperation(typeof(calnera.analysis.impl.SelectionOperation));
            analysisRegistry.RegisterOperation(typeof(calnera.analysis.impl.EndOfPipelineOperation));
            analysisRegistry.RegisterOperation(typeof(calnera.analysis.impl.VoxelResultOperation));
        }
    }
}
