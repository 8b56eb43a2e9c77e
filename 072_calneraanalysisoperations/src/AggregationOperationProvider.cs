/*
 * Registers the aggregate-features operation type with the analysis extension registry that is
 * passed to RegisterAnalysisExtensions.
 */
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.extensions;
using calnera.analysisoperations.aggregatefeatures;

namespace calnera.analysisoperations;

public class AggregationOperationProvider : AnalysisExtensionProvider
{
    public void RegisterAnalysisExtensions(AnalysisExtensionRegistry analysisRegistry)
    {
        analysisRegistry.RegisterOperation(typeof(AggregateFeaturesOperation));
    }
}
