/*
 * Draws a padded block of word-wrapped text inside a filled, bordered box whose colours follow the
 * chosen style. Each setter that can change the layout calls updateSize, which measures the text,
 * resizes the figure to fit and requests a redraw, so the size follows the last text, font, width
 * and padding set.
 */
using System.Drawing;
using System.Windows.Forms;

namespace calnera.data.transformation.control.interaction
{
    internal class InfoFigure : calnera.browser.drawing.Figure
    {
        public enum TextStyle { Info, Message, Warning, Error };

        /*************************************************************
        *   Variables
        */
        private string m_text = string.Empty;
        private TextStyle m_style = TextStyle.Message;
        private Font m_font = SystemFonts.DefaultFont;
        private Padding m_padding = new Padding(5);
        private TextFormatFlags m_formatflags = TextFormatFlags.WordBreak | TextFormatFlags.WordEllipsis;
        /// <summary>
        /// Total width, padding included, that the text wraps within; the figure's own width is the
        /// measured text width plus padding, so short text gives a narrower figure.
        /// </summary>
        private int m_width = 300;


        /*************************************************************
        *   Properties
        */
        public string Text
        {
            get { return m_text; }
            set
            {
                // Null is stored as empty, and paintFigure draws nothing for empty text.
                m_text = (string.IsNullOrEmpty(value)) ? string.Empty : value;
                updateSize();
            }
        }

        public TextStyle Style
        {
            get { return m_style; }
            set
            {
                if (m_style != value)
                {
                    m_style = value;
                    updateSize();
                }
            }
        }


        public int Width
        {
            get { return m_width; }
            set
            {
                if (m_width != value)
                {
                    m_width = value;
                    updateSize();
                }
            }
        }

        public Font Font 
        {
            get { return m_font; }
            set
            {
                m_font = value;
                updateSize();
            }
        }

        public Padding Padding
        {
            get { return m_padding; }
            set
            {
                if (m_padding != value)
                {
                    m_padding = value;
                    updateSize();
                }
          }
        }

        /*************************************************************
        *   Methods
        */
        public InfoFigure()
        {
            ForegroundColor = Color.Black;
        }

        /// <summary>
        /// Fills the box one pixel in from its edge, draws a one-pixel border on the outer edge,
        /// then the text inside the padded area. Warning and Error take colours from
        /// BrowserControls.InfoPanel; Info, Message and any other value use a WhiteSmoke fill with
        /// a light grey border.
        /// </summary>
        protected override void paintFigure(System.Drawing.Graphics graphics, System.Drawing.Rectangle clipRectangle)
        {
            if(string.IsNullOrEmpty(Text))
                return;

            Rectangle textbounds = Bounds;
            textbounds.X += Padding.Left;
            textbounds.Y += Padding.Top;
            textbounds.Width -= Padding.Horizontal;
            textbounds.Height -= Padding.Vertical;

            Rectangle bounds = Bounds;
            Brush filling;
            Pen border;
            switch (m_style)
            {
                case TextStyle.Warning:
                    filling = new SolidBrush(BrowserControls.InfoPanel.WarningColor);
                    border = new Pen(BrowserControls.InfoPanel.WarningBorderColor);
                    break;

                case TextStyle.Error:
                    filling = new SolidBrush(BrowserControls.InfoPanel.ErrorColor);
                    border = new Pen(BrowserControls.InfoPanel.ErrorBorderColor);
                    break;

                case TextStyle.Info:
                default:
                    filling = new SolidBrush(Color.WhiteSmoke);
                    border = Pens.LightGray;
                    break;
            }
            graphics.FillRectangle(filling, bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2);
            graphics.DrawRectangle(border, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            TextRenderer.DrawText(graphics, m_text, m_font, textbounds, ForegroundColor, m_formatflags);
            filling.Dispose();
            // Pens.LightGray is a shared system pen, so only the pens created here are disposed.
            if (!ReferenceEquals(border, Pens.LightGray))
                border.Dispose();
        }

        private void updateSize()
        {
            // With Width 300 and padding 5 on every side the text wraps within 290 pixels, and the
            // figure becomes the measured size plus 10 in each direction.
            Size textSize = new Size(m_width - Padding.Horizontal, 0);
            textSize = TextRenderer.MeasureText(m_text, m_font, textSize, m_formatflags);
            setSize(textSize.Width + m_padding.Horizontal, textSize.Height + m_padding.Vertical);
            update();
        }
    }
}
