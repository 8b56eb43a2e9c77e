using System.Drawing;

namespace calnera.browser.drawing
{
    public abstract partial class Figure
    {
        /// <summary>Marks the part of the given area that the figure covers invalid in its layer (while it is visible).</summary>
        public virtual void Invalidate(Rectangle area)
        {
            if (!m_visible)
                return;
            Rectangle bounds = getPaintBounds();
            bounds.Intersect(area);
            if (!bounds.IsEmpty)
                Layer?.invalidate(bounds);
        }
    }
}
