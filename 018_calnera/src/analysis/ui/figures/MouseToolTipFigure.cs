using System.Drawing;
using System.Windows.Forms;
using calnera.browser.drawing;

namespace calnera.analysis.ui.figures
{
    /// <summary>
    /// A tool tip that follows the mouse over the viewer: its text in a box below and right of
    /// TextPosition, moved back inside ViewBounds where it would leave them.
    /// </summary>
    public class MouseToolTipFigure : Figure
    {
        private const int Offset = 16;
        private const int Padding = 3;

        private string m_text = string.Empty;
        private Point m_textPosition;
        private Rectangle m_viewBounds;

        public string Text
        {
            get { return m_text; }
            set
            {
                m_text = value ?? string.Empty;
                UpdateBounds();
            }
        }

        public Point TextPosition
        {
            get { return m_textPosition; }
            set
            {
                m_textPosition = value;
                UpdateBounds();
            }
        }

        public Rectangle ViewBounds
        {
            get { return m_viewBounds; }
            set
            {
                m_viewBounds = value;
                UpdateBounds();
            }
        }

        private void UpdateBounds()
        {
            setBounds(m_text.Length == 0
                ? Rectangle.Empty
                : PlaceText(TextRenderer.MeasureText(m_text, SystemFonts.DefaultFont), m_textPosition, m_viewBounds));
        }

        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
        {
            if (m_text.Length > 0)
                PaintText(graphics, m_text, Bounds);
        }

        /// <summary>
        /// The box for text of the size, below and right of the position, kept inside the view
        /// bounds (when there are any).
        /// </summary>
        internal static Rectangle PlaceText(Size textSize, Point position, Rectangle viewBounds)
        {
            var box = new Rectangle(position.X + Offset, position.Y + Offset, textSize.Width + 2 * Padding, textSize.Height + 2 * Padding);
            if (!viewBounds.IsEmpty)
            {
                if (box.Right > viewBounds.Right)
                    box.X = position.X - Offset - box.Width;
                if (box.Bottom > viewBounds.Bottom)
                    box.Y = position.Y - Offset - box.Height;
                if (box.X < viewBounds.Left)
                    box.X = viewBounds.Left;
                if (box.Y < viewBounds.Top)
                    box.Y = viewBounds.Top;
            }
            return box;
        }

        internal static void PaintText(Graphics graphics, string text, Rectangle box)
        {
            using (var background = new SolidBrush(Color.FromArgb(200, 30, 30, 30)))
                graphics.FillRectangle(background, box);
            TextRenderer.DrawText(graphics, text, SystemFonts.DefaultFont, box, Color.White,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
