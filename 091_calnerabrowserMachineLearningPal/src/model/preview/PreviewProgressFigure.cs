/*
 * Overlay that draws a status caption, with the percentage appended, and a thin progress bar along
 * the bottom of its bounds. The PercentComplete setter also drives visibility. Reaching 100 hides
 * the overlay and a lower value shows it again. After Deactivate, changes are ignored until
 * Activate is called. Setting Text or PercentComplete invalidates the figure, and paintFigure
 * reads Text, ShowProgress and the percentage fresh on every paint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.browser.MachineLearningPalette.model.preview {
    class PreviewProgressFigure : calnera.browser.drawing.Figure, IProgressControl, ITextControl {
        private String m_text = null;
        private int m_percentageComplete;
        private bool m_deactivated;

        public PreviewProgressFigure(Rectangle bounds)
            : base() {
            ForegroundColor = Color.White;
            // An alpha of 196 of 255 lets the content underneath show through the bar and text
            // backdrops.
            BackgroundColor = Color.FromArgb(196, Color.Black);
            Text = "Creating preview";
            ShowProgress = true;
            m_deactivated = false;
            this.setBounds(bounds);
        }

        /// <summary>
        /// Bounds start at the origin, which the centring in paintFigure relies on.
        /// </summary>
        public void SetSize(System.Drawing.Size size) {
            setBounds(new System.Drawing.Rectangle(System.Drawing.Point.Empty, size));
        }

        #region IProgressControl implementation
        public bool ShowProgress {
            get;
            set;
        }
        #endregion

        #region ITextControl implementation
        public String Text {
            get { return m_text; }
            set {
                m_text = value;
                this.Invalidate();
            }
        }
        #endregion

        #region IProgressControl implementation
        public virtual int PercentComplete {
            get { return m_percentageComplete; }
            set {
                // Unchanged values cause no repaint. While deactivated the value is not stored
                // either, so after Activate the old percentage remains until a different one
                // arrives.
                if (m_percentageComplete != value && !m_deactivated) {
                    // hide when percentage reaches 100 - back when changed to lower value
                    this.Visible = value < 100;
                    m_percentageComplete = value;
                    this.Invalidate();
                    update();
                }
            }
        }

        public virtual bool IsDisposed {
            get { return false; }
        }

        public virtual void Hide() {
            this.Visible = false;
            this.Invalidate();
            update();
        }

        /// <summary>
        /// Unlike Hide, whose effect the next PercentComplete change below 100 undoes, this also
        /// blocks later updates from showing the figure again.
        /// </summary>
        public void Deactivate() {
            m_deactivated = true;
            this.Visible = false;
            this.Invalidate();
            update();
        }

        public void Activate() {
            m_deactivated = false;
        }

        /// <summary>
        /// Resets the percentage only; Visible keeps its current value.
        /// </summary>
        public virtual void Clear() {
            m_percentageComplete = 0;
            this.Invalidate();
            update();
        }
        #endregion

        #region Paint
        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle) {
            using (Brush backBrush = new SolidBrush(BackgroundColor)) {
                System.Drawing.Rectangle bounds = Bounds;

                int y = bounds.Bottom;
                int percentage = m_percentageComplete;
                bool showProgess = ShowProgress;
                bool showProgessBar = percentage < 100;

                if (showProgess && showProgessBar) {
                    // Draw Border
                    y -= 4; // 2 pixel progress plus two margin
                    // Filled width inside a 1-pixel inset, using integer division; with bounds 202
                    // wide and 37 percent it is 200*37/100 = 74.
                    int x1 = (bounds.Width - 2) * percentage / 100;
                    graphics.FillRectangle(backBrush, bounds.X, y, bounds.Width, 4);

                    // Draw Progress
                    using (Brush foreBrush = new SolidBrush(ForegroundColor)) {
                        graphics.FillRectangle(foreBrush, bounds.X + 1, y + 1, x1, 2);
                    }
                }

                // Draw Text Messages
                String text = Text;
                if (showProgess && showProgessBar) {
                    text += String.Format(" ({0}%)", percentage);
                }

                // With ShowProgress on and the percentage at 100 or more, no text is drawn. With
                // ShowProgress off, Text is drawn alone at the bottom edge.
                if (text.Length > 0 && (!showProgess || showProgessBar)) {
                    TextFormatFlags flags = TextFormatFlags.Default; // don't use NoClipping because of the height
                    Size textSize = TextRenderer.MeasureText(
                        graphics,
                        text,
                        System.Drawing.SystemFonts.DefaultFont,
                        this.Size,
                        flags);

                    // X is computed from the width alone, so the text is centred when bounds start
                    // at x 0. Its bottom sits 5 px above y, and the 5 px inflated backdrop reaches
                    // down to y.
                    System.Drawing.Rectangle rect = new System.Drawing.Rectangle((bounds.Width - textSize.Width) / 2, y - textSize.Height - 5, textSize.Width, textSize.Height);

                    // Draw the rectangle with margins
                    graphics.FillRectangle(backBrush, System.Drawing.Rectangle.Inflate(rect, 5, 5));

                    // Now draw the text inset by 5 pixel margin
                    TextRenderer.DrawText(graphics, text, System.Drawing.SystemFonts.DefaultFont, rect, ForegroundColor, flags);
                }
            }
        }
        #endregion
    }
}
