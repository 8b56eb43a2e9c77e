/*
 * Brush tool whose left button erases by default instead of painting.
 */
namespace calnera.objectstoreui.tools {
    internal class DrawToolErase : DrawToolBrush {
        public DrawToolErase(DrawToolModel model) : base(model) {
            m_defaultMode = BrushMode.Remove;
        }

    }
}
