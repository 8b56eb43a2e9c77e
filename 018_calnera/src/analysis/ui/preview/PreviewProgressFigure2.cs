/*
 * Overlay figure that shows progress: a 4-pixel bar along the bottom of its bounds, filled in
 * proportion to PercentComplete, and above it the text with the percentage appended, both on the
 * translucent background. Text changes only invalidate, while percentage changes and Clear also
 * call update. Clear resets the percentage but keeps the text.
 */
using calnera.browser;
using System.Drawing;
using TextRenderer = System.Windows.Forms.TextRenderer;
using TextFormatFlags = System.Windows.Forms.TextFormatFlags;
using calnera.browser.drawing;

namespace calnera.analysis.ui.preview
{
    public class PreviewProgressFigure2 : Figure, IProgressControl, ITextControl
    {
        private string m_progressText;
        private int m_percentageComplete;

        public bool ShowProgress { get; set; } = true;

        public PreviewProgressFigure2(Rectangle bounds)
        {
            ForegroundColor = Color.White;
            BackgroundColor = Color.FromArgb(196, Color.Black);
            setBounds(bounds);
        }

        public string Text
        {
            get => m_progressText;
            set
            {
                m_progressText = value;
                Invalidate();
            }
        }

        public virtual int PercentComplete
        {
            get => m_percentageComplete;
            set
            {
                if (m_percentageComplete != value)
                {
                    m_percentageComplete = value;
                    Invalidate();
                    update();
                }
            }
        }

        /// <summary>
        /// Always false.
        /// </summary>
        public virtual bool IsDisposed => false;

        public virtual void Hide()
        {
            Visible = false;
            Invalidate();
            update();
        }

        public virtual void Clear()
        {
            m_percentageComplete = 0;
            Invalidate();
            update();
        }

        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
        {
            var text = Text ?? string.Empty;
            var percentageComplete = m_percentageComplete;

            using (var backgroundBrush = new SolidBrush(BackgroundColor))
            {
                var bounds = Bounds;

                // Without a progress bar, the text box sits directly above the bottom edge.
                var progressBarTop = bounds.Bottom;
                if (ShowProgress)
                {
                    progressBarTop -= 4;
                    // The filled width leaves a 1-pixel border; with Width 202 at 50 percent it is
                    // 200 * 50 / 100 = 100 pixels, integer division truncating.
                    var percentageWidth = (bounds.Width - 2) * percentageComplete / 100;
                    graphics.FillRectangle(backgroundBrush, bounds.X, progressBarTop, bounds.Width, 4);
                    using (var foregroundBrush = new SolidBrush(ForegroundColor))
                    {
                        graphics.FillRectangle(foregroundBrush, bounds.X + 1, progressBarTop + 1, percentageWidth, 2);
                    }
                    // The percentage is appended only when the bar is shown.
                    text = $"{text} ({percentageComplete}%)";
                }

                if (text.Length > 0)
                {
                    var size = TextRenderer.MeasureText(graphics, text, SystemFonts.DefaultFont, Bounds.Size, TextFormatFlags.Left);
                    // The text sits 5 pixels above the bar top, and its background extends 5
                    // pixels beyond the text on each side.
                    var textBounds = new Rectangle((bounds.Width - size.Width) / 2, progressBarTop - size.Height - 5, size.Width, size.Height);
                    graphics.FillRectangle(backgroundBrush, Rectangle.Inflate(textBounds, 5, 5));

                    TextRenderer.DrawText(graphics, text, SystemFonts.DefaultFont, textBounds, ForegroundColor, TextFormatFlags.Left);
                }
            }
        }
    }
}
