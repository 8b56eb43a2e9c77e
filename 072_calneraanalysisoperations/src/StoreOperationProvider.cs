/*
 * Registers sixteen operation types with the analysis extension registry that is passed in. The
 * types cover masking, import and export, filtering, distances, merging, grouping, compartments,
 * measure frames and persistent features. Each type is registered by its Type object, so the
 * registry creates and describes the operations. This provider holds no state and only adds
 * entries.
 */
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.extensions;
using calnera.analysisoperations.coloc;
using calnera.analysisoperations.distance;
using calnera.analysisoperations.filter;
using calnera.analysisoperations.grouping;
using calnera.analysisoperations.import;
using calnera.analysisoperations.measureFrame;
using calnera.analysisoperations.merge;
using calnera.analysisoperations.store;
using calnera.analysisoperations.voxel;

namespace calnera.analysisoperations
{

    public class StoreOperationProvider : AnalysisExtensionProvider
    {
        public void RegisterAnalysisExtensions(AnalysisExtensionRegistry analysisRegistry)
        {
            analysisRegistry.RegisterOperation(typeof(ObjectMaskOperation));
            analysisRegistry.RegisterOperation(typeof(ImportAnnotationOperation));
            analysisRegistry.RegisterOperation(typeof(ImportObjectOperation));
            analysisRegistry.RegisterOperation(typeof(FeatureFilterOperation));
            // The older and the current distance operation types are both registered, so both stay
            // available from this registry; removing either one takes it out.
            analysisRegistry.RegisterOperation(typeof(DistancesOperationDeprecated));
            analysisRegistry.RegisterOperation(typeof(DistancesOperation));
            analysisRegistry.RegisterOperation(typeof(CombineOutputsOperation));
            analysisRegistry.RegisterOperation(typeof(TouchingEdgeFilterOperation));
            analysisRegistry.RegisterOperation(typeof(CompartmentOperation));
            analysisRegistry.RegisterOperation(typeof(GroupingOperation));
            analysisRegistry.RegisterOperation(typeof(GroupByFeatureOperation));
            analysisRegistry.RegisterOperation(typeof(StoreObjectOperation));
            analysisRegistry.RegisterOperation(typeof(VolumeMeshExportOperation));
            analysisRegistry.RegisterOperation(typeof(ExportObjectOperation));
            analysisRegistry.RegisterOperation(typeof(CreateMeasureFramesOperation));
            analysisRegistry.RegisterOperation(typeof(PersistentFeaturesOperation));
        }
    }
}
