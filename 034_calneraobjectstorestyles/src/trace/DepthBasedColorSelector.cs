/*
 * Colours trace nodes, edges and connections by branch depth along the default branch-depth
 * gradient, repeating the gradient as depth grows. Component and trace colours stay the fixed
 * colour passed in.
 */
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using System;
using System.Drawing;
using System.Linq;

namespace calnera.objectstore.styles.trace {
    class DepthBasedColorSelector : TracePartColorSelector {
        private Color m_color;
        private int m_modulo;
        private double m_factor;
        private IGradientDescriptor m_gradient;

        public DepthBasedColorSelector(Trace trace, int color) {
            m_color = Color.FromArgb(color);

            m_gradient = FeatureRegistry.Instance.GradientProvider.GetGradientDescriptor(ObjectStyleDefaults.ColorByBranchDepthGradient);

            // The cycle is at least 11 long. With 5 control points the modulo is 11 and the factor
            // 0.1, so depth 3 maps to 0.3, depth 10 to 1.0 and depth 11 back to 0.
            m_modulo = Math.Max(10, m_gradient.Gradient.ControlPoints.Count()) + 1;
            m_factor = 1.0 / (m_modulo - 1);
        }

        Color GetColor(TraceNode node) {
            var value = (float)((node.BranchDepth % m_modulo) * m_factor);
            return m_gradient.Gradient.GetRgbValue(value);
        }

        public override Color GetComponentColor(TraceComponent component) {
            return m_color;
        }

        public override void GetConnectionColor(TraceComponentConnection connection, out Color startColor, out Color endColor) {
            // Each end takes the colour of its own node's depth, so one connection can blend two
            // colours.
            startColor = GetColor(connection.StartNode);
            endColor = GetColor(connection.EndNode);
        }

        public override void GetEdgeColor(TraceComponent component, TraceEdge edge, out Color startColor, out Color endColor) {
            // Edges blend in the same way, from the start node's depth colour to the end node's.
            startColor = GetColor(edge.StartNode);
            endColor = GetColor(edge.EndNode);
        }

        public override Color GetTraceColor(Trace trace) {
            return m_color;
        }

        public override Color GetNodeColor(TraceComponent component, TraceNode node) {
            return GetColor(node);
        }
    }
}
