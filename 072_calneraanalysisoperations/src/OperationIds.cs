/*
 * Gathers the string identifiers of the analysis operations in one static class, so code that
 * registers or looks up an operation can share one constant instead of repeating the text.
 */
namespace calnera.analysisoperations;

public static class OperationIds
{
    /// <summary>
    /// Each value is a dotted name whose third part (volume, store or measureFrame) groups the
    /// operations. Lookups compare the whole string, so changing any value changes which operation
    /// it matches.
    /// </summary>
    public const string OBJECT_MASK_ID = "calnera.analysis.volume.ObjectMaskOperation";
    public const string SEGMENT_MORPHOLOGY_ID = "calnera.analysis.volume.Morphology";
    public const string COMBINE_OUTPUTS_ID = "calnera.analysis.volume.CombineOutputs";
    public const string TRACING_ID = "calnera.analysis.volume.APP2Tracing";
    public const string TRACING_Advantra_ID = "calnera.analysis.volume.AdvantraTracing";
    public const string OBJECT_FILTER_ID = "calnera.analysis.volume.FeatureFilter";
    public const string TOUCHING_EDGE_FILTER_ID = "calnera.analysis.volume.TouchingEdgeFilter";
    public const string COMPARTMENTALIZATION_ID = "calnera.analysis.volume.Compartmentalization";
    public const string OBJECT_GROUPING_ID = "calnera.analysis.volume.ObjectGrouping";
    public const string GROUP_OBJECTS_BY_FEATURE_ID = "calnera.analysis.volume.GroupObjectsByFeature";
    public const string EXPORT_OBJECTFEATURES_ID = "calnera.analysis.store.ExportObjectFeatures";
    public const string EXPORT_VOLUMEMESH_ID = "calnera.analysis.store.VolumeMeshExport";
    public const string STORE_OBJECTS_ID = "calnera.analysis.store.StoreObjects";
    public const string CREATE_MEASURE_FRAMES_ID = "calnera.analysis.measureFrame.CreateMeasureFrame";
}
