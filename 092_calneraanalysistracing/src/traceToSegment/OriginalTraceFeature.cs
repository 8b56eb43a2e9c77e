using calnera.objectstore.features;

namespace calnera.analysis.tracing.traceToSegment;

/// <summary>
/// The stored feature that holds, for each segment made by "Convert Traces to Segments", the id of
/// the trace it was built from (one Int64 value, written by TraceToSegmentOperation).
/// </summary>
internal static class OriginalTraceFeature
{
    public const string FeatureId = "calnera.analysis.features.tracing.original-trace";
    public const string FeatureName = "Original Trace";

    /// <summary>
    /// Registers the feature once; later calls return the registered descriptor.
    /// </summary>
    public static StoredFeatureDescriptor CreateFeature()
    {
        if (FeatureRegistry.Instance.GetFeatureDescriptor(FeatureId) is StoredFeatureDescriptor registered)
            return registered;

        var descriptor = new StoredFeatureDescriptor(new StoredFeatureParameter()
        {
            Identifier = FeatureId,
            Name = FeatureName,
            Values = new StoredFeatureParameterValue[]
            {
                new StoredFeatureParameterValue() { Name = "Trace Id", DataType = ValueDataType.Int64, Unit = default }
            }
        });

        FeatureRegistry.Instance.AddCustomFeature(descriptor);
        return descriptor;
    }
}
