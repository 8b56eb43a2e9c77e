/*
 * Registers the current and the older segment tracker operation types with the analysis extension
 * registry, so both can be created from it.
 */
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.extensions;
using calnera.analysisoperations.tracking;

namespace calnera.analysisoperations;

public class TrackerOperationProvider : AnalysisExtensionProvider
{
    public void RegisterAnalysisExtensions(AnalysisExtensionRegistry analysisRegistry)
    {
        analysisRegistry.RegisterOperation(typeof(SegmentTrackerOperation));
        analysisRegistry.RegisterOperation(typeof(DeprecatedSegmentTrackerOperation));
    }
}
