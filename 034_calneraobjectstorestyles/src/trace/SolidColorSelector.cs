/*
 * Gives every trace, component, node, edge and connection the single ARGB colour passed to the
 * constructor, so both ends of edges and connections always match.
 */
using System.Drawing;

namespace calnera.objectstore.styles.trace {
    class SolidColorSelector : TracePartColorSelector {
        private Color m_color;

        public SolidColorSelector(int color) {
            // The int is read as a full ARGB value, alpha included.
            m_color = Color.FromArgb(color);
        }

        public override Color GetComponentColor(TraceComponent component) {
            return m_color;
        }

        public override void GetConnectionColor(TraceComponentConnection connection, out Color startColor, out Color endColor) {
            startColor = m_color;
            endColor = m_color;
        }

        public override void GetEdgeColor(TraceComponent component, TraceEdge edge, out Color startColor, out Color endColor) {
            startColor = m_color;
            endColor = m_color;
        }
        public override Color GetTraceColor(Trace trace) {
            return m_color;
        }

        public override Color GetNodeColor(TraceComponent component, TraceNode node) {
            return m_color;
        }
    }
}
