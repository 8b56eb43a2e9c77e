/*
 * Sizes a child text box to the control's inner width and raises AutoSize after each bounds-driven
 * resize; disposing the control clears Target.
 */
using System;
using System.Windows.Forms;

namespace BrowserControls {
    public partial class EnterValueControl : UserControl {
        public EnterValueControl() {
            InitializeComponent();

            this.Disposed += HandleDisposed;
        }

        private void HandleDisposed(object sender, EventArgs e) {
            this.Target = null;
        }

        /// <summary>
        /// Declared with new, so it hides the inherited AutoSize member; OnAutoSize raises it once
        /// ControlLayouter has resized the text box.
        /// </summary>
        public new event EventHandler<EventArgs> AutoSize;

        protected override void OnControlAdded(ControlEventArgs e) {
            base.OnControlAdded(e);

            if (e.Control is TextBox) {
                e.Control.Width = this.Width - this.Padding.Left - this.Padding.Right;
                e.Control.Left = this.Padding.Left;
                e.Control.Top = this.Padding.Top;
            }
        }

        protected override void OnPaddingChanged(EventArgs e) {
            base.OnPaddingChanged(e);

            this.PerformLayout();
        }

        protected override void OnLayout(LayoutEventArgs levent) {
            base.OnLayout(levent);

            // Only layout passes caused by a bounds change resize the text box; the
            // padding-triggered PerformLayout has no affected property and skips it.
            if (levent.AffectedProperty == "Bounds")
                this.ControlLayouter();
        }

        private void ControlLayouter() {
            TextBox tb = TextBox;
            if (tb != null) {
                // Also subtracts the popup's horizontal margin: width 120, padding 4 and 4, margin
                // 2 and 2 gives 108, narrower than the 112 set when the box was added.
                tb.Width = this.Width - this.Padding.Left - this.Padding.Right - (ParentPopup.Margin.Horizontal);
                OnAutoSize();
            }
        }

        protected virtual void OnAutoSize() {
            if (AutoSize != null)
                AutoSize(this, EventArgs.Empty);
        }
    }
}
