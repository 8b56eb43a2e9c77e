/*
 * Colours a trace by structure. Soma and spine parts get their default colours, other parts are
 * coloured by branch level or node type, and components and the trace itself are dark gray. The
 * colours live in static fields shared by every instance. The constructor writes the start,
 * branching, end and normal node colours into TypeColors at the slots those NodeType values give,
 * and copies the soma, spine and edge defaults into the statics again. The node-type colours are
 * therefore in place only after an instance has been constructed.
 */
using System.Drawing;

namespace calnera.objectstore.styles.trace {
    class StructureBasedColorSelector : TracePartColorSelector {
        /// <summary>
        /// Slots that none of the constructor's NodeType writes reach keep these initial colours.
        /// </summary>
        private static Color[] TypeColors = new Color[] { Color.Pink, Color.Red, Color.Blue, Color.Green, Color.Yellow };
        private static Color SomaColor = ObjectStyleDefaults.SomaColor;
        private static Color SpineColor = ObjectStyleDefaults.SpineColor;
        private static Color PrimaryEdgeColor = ObjectStyleDefaults.EdgeColor;
        private static Color SecondaryEdgeColor = ObjectStyleDefaults.SecondaryEdgeColor;
        private static Color NoneNodeColor = Color.DarkGray;

        public StructureBasedColorSelector() {
            // These writes change the shared static array for all instances, not just this one.
            TypeColors[(int)NodeType.Start] = ObjectStyleDefaults.StartNodeColor;
            TypeColors[(int)NodeType.Branching] = ObjectStyleDefaults.BranchingNodeColor;
            TypeColors[(int)NodeType.End] = ObjectStyleDefaults.EndNodeColor;
            TypeColors[(int)NodeType.Normal] = NoneNodeColor;

            SomaColor = ObjectStyleDefaults.SomaColor;
            SpineColor = ObjectStyleDefaults.SpineColor;
            PrimaryEdgeColor = ObjectStyleDefaults.EdgeColor;
            SecondaryEdgeColor = ObjectStyleDefaults.SecondaryEdgeColor;
        }

        public override Color GetComponentColor(TraceComponent component) {
            return NoneNodeColor;
        }

        public override void GetConnectionColor(TraceComponentConnection connection, out Color startColor, out Color endColor) {
            // The checks run in order, so a connection that starts at a soma is soma-coloured even
            // when it ends at a spine; only when both ends are at branch level 0 does it get the
            // primary edge colour.
            if (connection.StartComponent.Type == SemanticType.Soma) {
                startColor = endColor = SomaColor;
            } else if (connection.EndComponent.Type == SemanticType.Spine) {
                startColor = endColor = SpineColor;
            } else if (connection.StartNode.BranchLevel == 0 && connection.EndNode.BranchLevel == 0) {
                startColor = endColor = PrimaryEdgeColor;
            } else {
                startColor = endColor = SecondaryEdgeColor;
            }
        }

        public override void GetEdgeColor(TraceComponent component, TraceEdge edge, out Color startColor, out Color endColor) {
            // Same order as for connections, but it tests the type of the component that owns the
            // edge.
            if (component.Type == SemanticType.Soma) {
                startColor = endColor = SomaColor;
            } else if (component.Type == SemanticType.Spine) {
                startColor = endColor = SpineColor;
            } else if (edge.StartNode.BranchLevel == 0 && edge.EndNode.BranchLevel == 0) {
                startColor = endColor = PrimaryEdgeColor;
            } else {
                startColor = endColor = SecondaryEdgeColor;
            }
        }

        public override Color GetTraceColor(Trace trace) {
            return NoneNodeColor;
        }

        public override Color GetNodeColor(TraceComponent component, TraceNode node) {
            // Soma and spine components colour all their nodes alike, whatever the node type.
            if (component.Type == SemanticType.Soma) {
                return SomaColor; 
            }
            if (component.Type == SemanticType.Spine) {
                return SpineColor;
            }
            // improves stacked mode, not all normal nodes red
            if (node.Type == NodeType.Normal) {
                // Normal nodes follow the edge colours: branch level 0 gives the primary colour
                // and any other level the secondary one.
                return node.BranchLevel == 0 ? PrimaryEdgeColor : SecondaryEdgeColor;
            } else {
                var typeIndex = (int)node.Type;
                // A node type whose numeric value lies past the end of the table falls back to
                // slot 0.
                if (typeIndex >= TypeColors.Length) {
                    typeIndex = 0;
                }
                return TypeColors[typeIndex];
            }
        }
    }
}
