/*
 * Counts the cell-body, branch and spine components of an object's canonical trace and exposes the
 * three counts as integer feature members. The descriptor loads the trace through the layout
 * loader and returns null when none exists.
 */
namespace calnera.objectstore.featureprovider
{
    using calnera.objectstore.features;
    using System.Linq;
    using System.Threading;

    [GenerateIndexAccessor]
    public partial record NeuronComponentsFeature : IFeature
    {
        [UnitlessFeatureMember("# Cell Bodies", 0, valueDataType: ValueDataType.Int)]
        public int Soma { get; init; }

        [UnitlessFeatureMember("# Neurites", 1, valueDataType: ValueDataType.Int)]
        public int Neurites { get; init; }
        
        [UnitlessFeatureMember("# Spines", 2, valueDataType: ValueDataType.Int)]
        public int Spines { get; init; }
    }

    public class NeuronComponentsFeatureDescriptor
        : FeatureDescriptor<NeuronComponentsFeature>
    {
        public const string ID = "calnera.analysis.features.neuron.components";

        public NeuronComponentsFeatureDescriptor()
            : base(ID, "Neuron Components")
        {

        }

        public override string Group => "Traces";

        public override NeuronComponentsFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // Only the canonical trace is read, so components in other trace types never affect
            // the counts.
            var traceLayout = TraceLayoutFeatureLoader.LoadTrace(context, objectId, TraceType.CANONICAL);

            // Without a trace the result is null rather than a record of zeros, which keeps
            // missing data apart from an empty trace.
            if (traceLayout is null)
                return null;

            // Each count makes its own pass over the component list; 2 cell bodies, 5 branches and
            // no spines give Soma 2, Neurites 5, Spines 0.
            return new NeuronComponentsFeature() { 
                Soma = traceLayout.Trace.Components.Count(comp => comp.Type == SemanticType.CELL_BODY), 
                Neurites = traceLayout.Trace.Components.Count(comp => comp.Type == SemanticType.BRANCH), 
                Spines = traceLayout.Trace.Components.Count(comp => comp.Type == SemanticType.SPINE)
            };
        }

        /// <summary>
        /// No object parts are requested here because the trace comes from the loader.
        /// </summary>
        public override ObjectParts GetRequiredParts() => ObjectParts.Nothing;
        public override bool IsObjectSupported(byte objectTypeID) => objectTypeID == 50;
    }
}
