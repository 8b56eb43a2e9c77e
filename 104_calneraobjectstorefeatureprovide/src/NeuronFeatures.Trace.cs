using calnera.objectstore.features;
using System;
using System.Linq;
using calnera.units;
using calnera.objectstore.trace;
using calnera.analysis.features.neuron;

namespace calnera.objectstore.featureprovider
{
    public static class OriginalTraceFeature
    {
        public const string FeatureID = "calnera.tracing.features.OriginalTraceFeature";
        /// <summary>
        /// Position of the Id value in CreateParameterValues.
        /// </summary>
        public const int ValueIndex_Id = 0;

        public static bool IsOriginalTraceFeature( IFeatureDescriptor<IFeature> featureDescriptor )
        {
            if ( featureDescriptor is null ) {
                return false;
            }
            if ( featureDescriptor is not StoredFeatureDescriptor descriptor ) {
                return false;
            }

            var actualValues = descriptor.Parameter.Values;
            var expectedValues = CreateParameterValues();
            // A descriptor with extra or fewer values is never treated as the original-trace
            // feature.
            if ( actualValues.Length != expectedValues.Length ) {
                return false;
            }

            // Values are compared pairwise in order, by name, data type and unit only, so a
            // reordered list does not match.
            return Enumerable.Range( 0, actualValues.Length ).All( ( index ) => IsSame( actualValues[ index ], expectedValues[ index ] ) );
        }

        public static StoredFeatureDescriptor? CreateFeature()
        {
            // Reuses an already registered descriptor so repeated calls do not add a second custom
            // feature; if that registered descriptor is not a StoredFeatureDescriptor, null is
            // returned.
            var existingDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor( FeatureID );
            if ( existingDescriptor is not null ) {
                return existingDescriptor as StoredFeatureDescriptor;
            }

            // The value layout here must stay in step with IsOriginalTraceFeature, which checks
            // descriptors against the same CreateParameterValues list.
            var parameter = new StoredFeatureParameter() {
                Identifier = FeatureID,
                Name = "Original Trace",
                Values = CreateParameterValues()
            };

            var descriptor = new StoredFeatureDescriptor( parameter );
            FeatureRegistry.Instance.AddCustomFeature( descriptor );

            return descriptor;
        }

        private static StoredFeatureParameterValue[] CreateParameterValues()
        {
            return [
                 new StoredFeatureParameterValue() {  Name="Id",
                                                      DataType= ValueDataType.Int64 } ];
        }

        private static bool IsSame( StoredFeatureParameterValue a, StoredFeatureParameterValue b )
        {
            return a.Name == b.Name
                   && a.DataType == b.DataType
                   && a.Unit == b.Unit;
        }

    }

    internal class TraceLayoutFeatureLoader
    {
        public static TraceLayout LoadTrace( IFeatureContext context, long objectId, TraceType traceType )
        {
            if ( context.GetObject( objectId ) is not TraceObject traceObject )
                return null;
            // A layout already attached to the object is reused; otherwise it is fetched and
            // cached on the object below.
            var traceLayout = traceObject.Layout ?? context.GetCommands().GetTraceLayout( objectId );
            if ( traceLayout is null )
                return null;


            // Links object and layout both ways, so later loads skip the fetch and callers can
            // reach the object through the layout.
            traceObject.Layout = traceLayout;
            traceLayout.TraceObject = traceObject;
            var trace = traceLayout.Trace;
            // Returns null when the trace is absent or of another type, but the layout stays
            // cached on the object either way.
            if ( trace is null || trace.Type != traceType )
                return null;
            return traceLayout;
        }
    }
}
