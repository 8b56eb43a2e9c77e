/*
 * Counts the components of a neuron's skeleton trace by semantic type and exposes the six counts
 * as an advanced, unitless feature. The descriptor loads the skeleton trace, counts the components
 * matching each type and fills the record. The record returns the counts by index as integers,
 * doubles or invariant-culture strings, with its switch arms numbered like the member attributes,
 * so adding a member means adding an arm with the same index to all three accessors.
 */
using System;
using System.Linq;
using System.Threading;
using calnera.ImageAbstraction.Traces;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
    [GenerateIndexAccessor]
    public record NeuronComponentsAdvancedFeature : IFeature
    {

        /// <summary>
        /// Values are declared as unsigned 64-bit data while the properties are int; the getters
        /// widen each count to long or double.
        /// </summary>
        [UnitlessFeatureMember( "# Cell Bodies", 0, valueDataType: ValueDataType.UInt64 )]
        required public int Soma { get; init; }

        [UnitlessFeatureMember( "# Neurites", 1, valueDataType: ValueDataType.UInt64 )]
        required public int Neurites { get; init; }

        /// <summary>
        /// Counts only basal dendrite components; apical ones go to ApicalDendrites, so the two
        /// counts never include the same component.
        /// </summary>
        [UnitlessFeatureMember( "# Dendrites", 2, valueDataType: ValueDataType.UInt64 )]
        required public int Dendrites { get; init; }
        
        [UnitlessFeatureMember( "# Apical Dendrites", 3, valueDataType: ValueDataType.UInt64 )]
        required public int ApicalDendrites { get; init; }

        [UnitlessFeatureMember( "# Axons", 4, valueDataType: ValueDataType.UInt64 )]
        required public int Axons { get; init; }

        [UnitlessFeatureMember( "# Spines", 5, valueDataType: ValueDataType.UInt64 )]
        required public int Spines { get; init; }

        /// <summary>
        /// Unlike the center feature, every valid index here has an integer value.
        /// </summary>
        public long? GetInt64Value( int index ) {
            return index switch {
                0 => Soma,
                1 => Neurites,
                2 => Dendrites,
                3 => ApicalDendrites,
                4 => Axons,
                5 => Spines,
                _ => throw new ArgumentOutOfRangeException( nameof( index ) )
            };
        }

        public double GetDoubleValue( int index ) {
            return index switch {
                0 => Soma,
                1 => Neurites,
                2 => Dendrites,
                3 => ApicalDendrites,
                4 => Axons,
                5 => Spines,
                _ => throw new ArgumentOutOfRangeException( nameof( index ) )
            };
        }

        public string GetStringValue( int index ) {
            return index switch {
                0 => Soma.ToString( System.Globalization.CultureInfo.InvariantCulture ),
                1 => Neurites.ToString( System.Globalization.CultureInfo.InvariantCulture ),
                2 => Dendrites.ToString( System.Globalization.CultureInfo.InvariantCulture ),
                3 => ApicalDendrites.ToString( System.Globalization.CultureInfo.InvariantCulture ),
                4 => Axons.ToString( System.Globalization.CultureInfo.InvariantCulture ),
                5 => Spines.ToString( System.Globalization.CultureInfo.InvariantCulture ),
                _ => throw new ArgumentOutOfRangeException( nameof( index ) )
            };
        }
    }

    public class NeuronComponentsAdvancedFeatureDescriptor : FeatureDescriptor<NeuronComponentsAdvancedFeature>
    {
        public const string ID = "calnera.analysis.features.neuron.components.advanced";

        public NeuronComponentsAdvancedFeatureDescriptor() : base( ID, "Neuron Components (advanced)" )
        {
            // Tags this descriptor with the Advanced category in addition to its Traces group.
            Categories = new string[] { "Advanced" };
        }
        
        public override string Group => "Traces";
        public override NeuronComponentsAdvancedFeature? CreateInstance( IFeatureContext context, long objectId, CancellationToken token )
        {
            // An object with no skeleton trace gets no feature.
            var layout = TraceLayoutFeatureLoader.LoadTrace( context, objectId, TraceType.Skeleton );
            if ( layout is null )
                return default;
            // Each count walks the component list once, six passes in all. A trace with one soma,
            // two basal dendrites and one axon gives Soma 1, Dendrites 2, Axons 1 and zero for the
            // other three; components of any type not listed here are counted nowhere.
            return new NeuronComponentsAdvancedFeature() {
                Soma = layout.Trace.Components.Count( comp => comp.Type == SemanticType.Soma ),
                Neurites = layout.Trace.Components.Count( comp => comp.Type == SemanticType.Neurite ),
                Dendrites = layout.Trace.Components.Count( comp => comp.Type == SemanticType.BasalDendrite ),
                ApicalDendrites = layout.Trace.Components.Count( comp => comp.Type == SemanticType.ApicalDendrite ),
                Axons = layout.Trace.Components.Count( comp => comp.Type == SemanticType.Axon ),
                Spines = layout.Trace.Components.Count( comp => comp.Type == SemanticType.Spine )
            };
        }

        public override ObjectParts GetRequiredParts()
        {
            // Requests no object parts, unlike the center descriptor.
            return ObjectParts.None;
        }

        public override bool IsObjectSupported( byte objectTypeID ) {
            // Accepts the same single object type ID as the center descriptor and rejects every
            // other.
            if ( objectTypeID == 50 )
                return true;

            return false;
        }
    }
}
