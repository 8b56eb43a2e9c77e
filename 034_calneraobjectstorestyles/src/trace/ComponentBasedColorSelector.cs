/*
 * Colours a trace by component. Each component of the trace passed to the constructor gets one
 * colour, worked out in advance into a dictionary, and every node, edge and connection takes the
 * colour of its component. Soma, spine and basal dendrite components use ObjectStyleDefaults, and
 * all other types use the table in GetDefaultComponentColor.
 */
using System.Collections.Generic;
using System.Drawing;

namespace calnera.objectstore.styles.trace {
    class ComponentBasedColorSelector : TracePartColorSelector {
        private Dictionary<TraceComponent, Color> m_componentColors = new Dictionary<TraceComponent, Color>();

        /// <summary>
        /// Any type without a case, BasalDendrite among them, falls through to pink.
        /// </summary>
        private static Color GetDefaultComponentColor(SemanticType componentType) {
            switch (componentType) {
                case SemanticType.Soma: return Color.Red;
                case SemanticType.Axon: return Color.Gray;
                case SemanticType.ApicalDendriticTrunk: return Color.Green;
                case SemanticType.ApicalTuft: return Color.Magenta;
                case SemanticType.Spine: return Color.Blue;
                                    default: return Color.Pink;
            }
        }

        public ComponentBasedColorSelector(Trace trace) {
            foreach(var c in trace.Components) {
                m_componentColors[c] = 
                    c.Type == SemanticType.Soma ? ObjectStyleDefaults.SomaColor :
                    c.Type == SemanticType.Spine ? ObjectStyleDefaults.SpineColor :
                    c.Type == SemanticType.BasalDendrite ? ObjectStyleDefaults.SecondaryEdgeColor :
                    GetDefaultComponentColor(c.Type);
            }
        }

        public override Color GetComponentColor(TraceComponent component) {
            // Throws KeyNotFoundException for a component that was not part of the trace given to
            // the constructor.
            return m_componentColors[component];
        }

        public override void GetConnectionColor(TraceComponentConnection connection, out Color startColor, out Color endColor) {
            // connect to end spine else to start component
            if (connection.EndComponent.Type == SemanticType.Spine) {
                startColor = endColor = GetComponentColor(connection.EndComponent);
            } else {
                startColor = endColor = GetComponentColor(connection.StartComponent);
            }
        }

        public override void GetEdgeColor(TraceComponent component, TraceEdge edge, out Color startColor, out Color endColor) {
            // Both ends of an edge share the component's colour, so edges never blend.
            startColor = endColor = GetComponentColor(component);
        }

        /// <summary>
        /// GetDefaultComponentColor has no BasalDendrite case, so this always returns pink.
        /// </summary>
        public override Color GetTraceColor(Trace trace) {
            return GetDefaultComponentColor(SemanticType.BasalDendrite);
        }

        public override Color GetNodeColor(TraceComponent component, TraceNode node) {
            return GetComponentColor(component);
        }
    }
}
