/*
 * A user control that draws one line of text beside its child controls, which are laid out in a
 * single row. The shared layout engine sends layout to DoLayout, which places each visible child
 * and stores the rectangle left over. OnPaint then draws the text inside that leftover rectangle.
 * GetPreferredSize adds up child widths and the measured text width. The measured text size is
 * cached and re-measured after the text or the header font changes.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

namespace BrowserControls
{
    public class TextPanel : UserControl
    {
        private Font m_headerFont;
        /// <summary>
        /// The area that remains after DoLayout has placed the children, and the area OnPaint draws
        /// the text into. It stays empty until the first layout, so no text is drawn before then.
        /// </summary>
        private Rectangle m_remainingBounds = Rectangle.Empty;
        private Size m_cachedTextSize = Size.Empty;
        /// <summary>
        /// Starts as true so that the first read of PreferredTextSize measures the text.
        /// </summary>
        private bool m_cachedTextSizeInvalid = true;

        public TextPanel()
        {
            // The text position depends on the client size, so the whole control is repainted on
            // every resize.
            ResizeRedraw = true;
            DoubleBuffered = true;            
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return base.Text; }
            set 
            { 
                base.Text = value;

                // With AutoSize on, new text can change the preferred size, so layout runs again.
                // Without it, a repaint is enough.
                if (AutoSize)
                    PerformLayout();

                Invalidate();                
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Font HeaderFont
        {
            get { return m_headerFont; }
            set 
            { 
                m_headerFont = value;
                OnHeaderFontChanged(EventArgs.Empty);
            }
        }
        public event EventHandler HeaderFontChanged;

        protected virtual void OnHeaderFontChanged(EventArgs e)
        {
            // The measured text size depends on the font, so the cached value is marked stale
            // before handlers and the repaint run.
            m_cachedTextSizeInvalid = true;

            HeaderFontChanged?.Invoke(this, e);

            Invalidate();
        }

        public override LayoutEngine LayoutEngine
        {
            // Every TextPanel returns the same engine instance.
            get { return TextPanelLayout.Instance; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter;
            // When no header font is set, the control Font is used. PreferredTextSize uses the
            // same fallback, so the measured and drawn text match.
            Font font = m_headerFont == null ? Font : m_headerFont;

            TextRenderer.DrawText(e.Graphics, Text, font, m_remainingBounds, ForeColor, flags);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            m_cachedTextSizeInvalid = true;
            base.OnTextChanged(e);
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            Size result = new Size();

            foreach (Control control in Controls)
            {
                if (control.Visible)
                {
                    // Children sit side by side, so widths add up and the tallest child sets the
                    // height. For example, children of 20x16 and 30x24, text of 50x13 and Padding
                    // 2 on each side give 104x28.
                    Size size = control.AutoSize ? control.GetPreferredSize(Size.Empty) : control.Size;

                    result.Width += size.Width;
                    result.Height = Math.Max(result.Height, size.Height);
                }
            }

            Size textSize = PreferredTextSize;
            result.Width += textSize.Width;
            result.Height = Math.Max(result.Height, textSize.Height);

            result.Width += Padding.Horizontal;
            result.Height += Padding.Vertical;

            return result;
        }

        internal bool DoLayout(LayoutEventArgs layoutEventArgs)
        {
            Rectangle bounds = ClientRectangle;

            foreach (Control control in Controls)
            {
                if (control.Visible)
                {
                    // Each size is limited to the space still free, which shrinks as earlier
                    // children in Controls order take their share.
                    Size size = control.AutoSize ? control.GetPreferredSize(bounds.Size) : control.Size;
                    size.Height = Math.Min(size.Height, bounds.Height);
                    size.Width = Math.Min(size.Width, bounds.Width);

                    // Centres the child vertically, and the +1 rounds an odd gap downward. For
                    // example, a height of 25 and a size of 16 give (25+1-16)/2 = 5.
                    int top = (bounds.Height + 1 - size.Height) / 2;

                    // Left-anchored children take space from the left edge and move X forward. All
                    // other children take space from the right, so only the width shrinks.
                    if ((control.Anchor & AnchorStyles.Left) == AnchorStyles.Left)
                    {
                        control.Bounds = new Rectangle(bounds.Left + control.Margin.Left, top, size.Width, size.Height);

                        bounds.Width -= size.Width;
                        bounds.X += size.Width;
                    }
                    else
                    {
                        control.Bounds = new Rectangle(bounds.Right - size.Width - control.Margin.Right, top, size.Width, size.Height);
                        bounds.Width -= size.Width;
                    }
                }                
            }

            m_remainingBounds = bounds;

            // Returning AutoSize tells the caller whether the parent container should also run
            // layout.
            return AutoSize;
        }

        private Size PreferredTextSize
        {
            get
            {
                if (m_cachedTextSizeInvalid)
                {
                    Font font = m_headerFont == null ? Font : m_headerFont;
                    m_cachedTextSize = TextRenderer.MeasureText(this.Text, font);
                    m_cachedTextSizeInvalid = false;
                }

                return m_cachedTextSize;
            }
        }
    }

    class TextPanelLayout : LayoutEngine
    {
        public static readonly TextPanelLayout Instance = new TextPanelLayout();

        public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
        {
            if (container is TextPanel textPanel)
                return textPanel.DoLayout(layoutEventArgs);

            return base.Layout(container, layoutEventArgs);
        }
    }
}
