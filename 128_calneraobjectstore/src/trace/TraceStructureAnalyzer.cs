using System;
using System.Collections.Generic;

namespace calnera.objectstore.trace
{
    /// <summary>
    /// Assists in calculating and analyzing structural information on neuron traces.
    /// </summary>
    public class TraceStructureAnalyzer
    {
        /// <summary>
        /// Calculates structural information, which was not provided in the initial XML file.
        /// </summary>
        /// <param name="layout">The <see cref="Trace"/> whose structure shall be initialized.</param>
        /// <param name="pixelSize">The real-world size of a single pixel within image data.</param>
        public static void InitializeStructuralInformation(TraceLayout layout, double[] pixelSize)
        {
            // Undefined traces are left untouched; any other non-neuron type throws.
            switch (layout.Trace.Type)
            {
                case TraceType.Undefined:
                    return;
                case TraceType.Neuron:
                    NeuronStructureAnalyzer.InitializeStructuralInformation(layout, pixelSize);
                    break;
                default:
                    throw new NotImplementedException($"Unknown trace type: {layout.Trace.Type}");
            }
        }

        /// <summary>
        /// Calculates structural information after an artificial dendrite has been added to a given trace.
        /// </summary>
        /// <param name="trace">The <see cref="Trace"/> whose structure needs to be recalculated.</param>
        public static void ReinitializeStructuralInformation(TraceLayout trace)
        {
            switch (trace.Trace.Type)
            {
                case TraceType.Undefined:
                    return;
                case TraceType.Neuron:
                    NeuronStructureAnalyzer.ReinitializeStructuralInformation(trace);
                    break;
                default:
                    // Unlike the other two methods, an unknown type throws ArgumentException here.
                    throw new ArgumentException($"Unknown trace type: {trace.Trace.Type}");
            }
        }

        /// <summary>
        /// Updates all structure-based information after a change of the trace structure.
        /// </summary>
        /// <param name="trace">The modified trace.</param>
        /// <param name="nodes">The set of concerned nodes.</param>
        public static void UpdateStructuralInformation(AugmentedTrace trace, IEnumerable<TraceNode> nodes)
        {
            switch (trace.Trace.Type)
            {
                case TraceType.Undefined:
                    return;
                case TraceType.Neuron:
                    NeuronStructureAnalyzer.UpdateStructuralInformation(trace, nodes);
                    break;
                default:
                    throw new NotImplementedException($"Unknown trace type: {trace.Trace.Type}");
            }
        }
    }
}
