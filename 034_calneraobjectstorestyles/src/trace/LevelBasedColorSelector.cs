/*
 * Colours nodes, edges and connections by branch level, picking entries from ObjectColor's colour
 * table. Component and trace colours use the fixed colour passed in.
 */
using System.Drawing;

namespace calnera.objectstore.styles.trace {
    class LevelBasedColorSelector : TracePartColorSelector {
        private Color m_color;

        public LevelBasedColorSelector(Trace trace, int color) {
            m_color = Color.FromArgb(color);
        }

        Color GetColorOfLevel(int level) {
            var colorTable = ObjectColor.GetColorTable();
            // Negative levels use their absolute value and the index wraps around the table, so
            // with an 8-entry table the levels 3, -3 and 11 share one colour.
            var slotIndex = System.Math.Abs(level);
            return Color.FromArgb(colorTable[slotIndex % colorTable.Length]);
        }

        Color GetColor(TraceNode node) {
            return GetColorOfLevel(node.BranchLevel);
        }

        public override Color GetComponentColor(TraceComponent component) {
            return m_color;
        }

        public override void GetConnectionColor(TraceComponentConnection connection, out Color startColor, out Color endColor) {
            // Connections and edges use their own BranchLevel, so both ends get the same colour.
            var c = GetColorOfLevel(connection.BranchLevel);
            startColor = c;
            endColor = c;
        }

        public override void GetEdgeColor(TraceComponent component, TraceEdge edge, out Color startColor, out Color endColor) {
            var c = GetColorOfLevel(edge.BranchLevel);
            startColor = c;
            endColor = c;
        }

        public override Color GetTraceColor(Trace trace) {
            return m_color;
        }

        public override Color GetNodeColor(TraceComponent component, TraceNode node) {
            return GetColor(node);
        }
    }
}
