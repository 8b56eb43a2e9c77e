using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace calnera.browser.drawing
{
    /// <summary>
    /// A figure made of other figures, painted bottom first in the order they were added; its
    /// bounds are the box around them. A transparent compound lets the mouse pass through: it
    /// never contains a location itself. A layer is the outermost compound of a viewer.
    /// </summary>
    public class CompoundFigure : Figure
    {
        private readonly List<Figure> m_children = new List<Figure>();
        private readonly bool m_transparent;

        public CompoundFigure()
            : this(false)
        {
        }

        public CompoundFigure(bool transparent)
        {
            m_transparent = transparent;
        }

        public virtual void add(Figure figure)
        {
            if (figure == null || m_children.Contains(figure))
                return;
            Invalidate();
            m_children.Add(figure);
            UpdateBounds();
        }

        public void AddRange(IEnumerable<Figure> figures)
        {
            foreach (Figure figure in figures)
                add(figure);
        }

        public virtual void remove(Figure figure)
        {
            if (figure == null)
                return;
            Invalidate();
            if (m_children.Remove(figure))
                UpdateBounds();
        }

        public virtual void removeAll()
        {
            Invalidate();
            m_children.Clear();
            UpdateBounds();
        }

        public virtual Figure[] getFigures()
        {
            return m_children.ToArray();
        }

        public override Rectangle getPaintBounds()
        {
            Rectangle bounds = Rectangle.Empty;
            foreach (Figure figure in m_children.Where(f => f.Visible))
            {
                Rectangle b = figure.getPaintBounds();
                bounds = bounds.IsEmpty ? b : Rectangle.Union(bounds, b);
            }
            return bounds;
        }

        public override bool Contains(Point location)
        {
            return !m_transparent && m_children.Any(f => f.Visible && f.Contains(location));
        }

        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
        {
            foreach (Figure figure in getFigures())
                figure.paint(graphics, clipRectangle);
        }

        private void UpdateBounds()
        {
            Rectangle bounds = Rectangle.Empty;
            foreach (Figure figure in m_children)
                bounds = bounds.IsEmpty ? figure.Bounds : Rectangle.Union(bounds, figure.Bounds);
            setBounds(bounds);
        }
    }
}
