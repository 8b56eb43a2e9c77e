using System;
using System.Collections.Generic;
using System.Drawing;

namespace calnera.browser.drawing
{
    /// <summary>The area of a layer that is to be painted anew.</summary>
    public class RepaintEventArgs : EventArgs
    {
        public RepaintEventArgs(Rectangle region)
        {
            Region = region;
        }

        public Rectangle Region { get; }
    }

    public delegate void RepaintEventHandler(object sender, RepaintEventArgs e);

    /// <summary>
    /// Figures drawn one above the other, in the order they were added. The layer gathers the
    /// areas its figures invalidate; update() raises one Repaint for all of them and clears them.
    /// </summary>
    public partial class Layer : CompoundFigure
    {
        private readonly object m_sync = new object();
        private readonly List<Figure> m_figures = new List<Figure>();
        private Rectangle m_invalid = Rectangle.Empty;
        private bool m_visible = true;

        public event RepaintEventHandler Repaint;

        public override bool Visible
        {
            get { return m_visible; }
            set
            {
                if (m_visible != value)
                {
                    m_visible = value;
                    invalidateAll();
                    update();
                }
            }
        }

        public override void add(Figure figure)
        {
            if (figure == null)
                return;
            lock (m_sync)
            {
                if (m_figures.Contains(figure))
                    return;
                figure.Layer?.remove(figure);
                m_figures.Add(figure);
            }
            figure.Layer = this;
            figure.Invalidate();
        }

        public override void remove(Figure figure)
        {
            if (figure == null)
                return;
            bool removed;
            lock (m_sync)
            {
                removed = m_figures.Remove(figure);
            }
            if (removed)
            {
                figure.Invalidate();
                figure.Layer = null;
            }
        }

        public override void removeAll()
        {
            foreach (Figure figure in getFigures())
                remove(figure);
        }

        public bool Contains(Figure figure)
        {
            lock (m_sync)
            {
                return m_figures.Contains(figure);
            }
        }

        public override Figure[] getFigures()
        {
            lock (m_sync)
            {
                return m_figures.ToArray();
            }
        }

        /// <summary>Adds the area to what the next update repaints.</summary>
        public void invalidate(Rectangle region)
        {
            if (region.Width <= 0 || region.Height <= 0)
                return;
            lock (m_sync)
            {
                m_invalid = m_invalid.IsEmpty ? region : Rectangle.Union(m_invalid, region);
            }
        }

        /// <summary>Invalidates the areas of all figures.</summary>
        public void invalidateAll()
        {
            foreach (Figure figure in getFigures())
                invalidate(figure.getPaintBounds());
        }

        /// <summary>Raises Repaint for the invalid area, if there is one, and clears it.</summary>
        public override void update()
        {
            Rectangle invalid;
            lock (m_sync)
            {
                invalid = m_invalid;
                m_invalid = Rectangle.Empty;
            }
            if (!invalid.IsEmpty)
                Repaint?.Invoke(this, new RepaintEventArgs(invalid));
        }

        /// <summary>Paints the visible figures that meet the clip rectangle, bottom first.</summary>
        public override void paint(Graphics graphics, Rectangle clipRectangle)
        {
            if (!m_visible)
                return;
            foreach (Figure figure in getFigures())
                figure.paint(graphics, clipRectangle);
        }
    }
}
