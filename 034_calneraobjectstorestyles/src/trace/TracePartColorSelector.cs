using System.Drawing;

namespace calnera.objectstore.styles.trace {
    /// <summary>
    /// Chooses colors for a trace and its components, nodes, edges and connections according to one
    /// coloring mode.
    /// </summary>
    public abstract class TracePartColorSelector {
        public abstract Color GetTraceColor(Trace trace);

        public abstract Color GetComponentColor(TraceComponent component);
        public abstract Color GetNodeColor(TraceComponent component, TraceNode node);

        /// <summary>
        /// Get color of edges for start and end nodes
        /// </summary>
        /// <param name="component">Component</param>
        /// <param name="edge">Edge</param>
        /// <param name="startColor">color of start node</param>
        /// <param name="endColor">color of end node</param>
        public abstract void GetEdgeColor(TraceComponent component, TraceEdge edge, out Color startColor, out Color endColor);

        /// <summary>
        /// Get colors of connection
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="startColor">color of start node</param>
        /// <param name="endColor">color of end node</param>
        public abstract void GetConnectionColor(TraceComponentConnection connection, out Color startColor, out Color endColor);

        /// <summary>
        /// Fixed, depth and level modes derive the base color from the trace id, not from the
        /// style's ARGB value; any other kind uses the style's ARGB as one solid color.
        /// </summary>
        public static TracePartColorSelector GetColorSelector(Trace trace, long traceId, ObjectStyle style) {
            switch(style.Color.Kind) {
                case StyleColorKind.Fixed:
                    return new SolidColorSelector(ObjectColor.GetColor(traceId));
                case StyleColorKind.TraceDepthBased:
                    return new DepthBasedColorSelector(trace, ObjectColor.GetColor(traceId));
                case StyleColorKind.TraceLevelBased:
                    return new LevelBasedColorSelector(trace, ObjectColor.GetColor(traceId));
                case StyleColorKind.TraceComponentBased:
                    return new ComponentBasedColorSelector(trace);
                case StyleColorKind.TraceStructureBased:
                    return new StructureBasedColorSelector();
                default:
                    return new SolidColorSelector(style.Color.ARGB);
            }
        }
    }
}
