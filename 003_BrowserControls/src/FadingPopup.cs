using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// Popup holding a small control next to the pointer. It fades out as the mouse moves away
    /// from it and closes once the mouse is MaxMouseDistance pixels or more away.
    /// </summary>
    [ToolboxItem(false)]
    public class FadingPopup : ToolStripDropDown
    {
        private readonly Timer m_timer;

        public FadingPopup(Control content)
        {
            if (content == null)
                throw new ArgumentNullException("content");
            Content = content;
            Padding = Padding.Empty;
            Margin = Padding.Empty;
            Items.Add(new ToolStripControlHost(content) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false, Size = content.Size });
            m_timer = new Timer { Interval = 50 };
            m_timer.Tick += HandleTimerTick;
        }

        public Control Content { get; private set; }

        /// <summary>Distance of the mouse from the popup, in pixels, at which it closes.</summary>
        [DefaultValue(50)]
        public int MaxMouseDistance { get; set; } = 50;

        /// <summary>Opacity while the mouse is over the popup.</summary>
        [DefaultValue(1f)]
        public float InitialOpacity { get; set; } = 1f;

        /// <summary>Raised for dialog keys (Escape, Delete, Enter …) pressed while the popup is open.</summary>
        public event KeyEventHandler DialogKey;

        public new void Show(Point screenLocation)
        {
            Opacity = InitialOpacity;
            base.Show(screenLocation);
            m_timer.Start();
        }

        /// <summary>
        /// Opacity for a mouse <paramref name="distance"/> pixels away: InitialOpacity at the popup,
        /// falling linearly to 0 at MaxMouseDistance.
        /// </summary>
        internal double OpacityAt(double distance)
        {
            if (MaxMouseDistance <= 0)
                return InitialOpacity;
            double fraction = 1.0 - Math.Min(distance, MaxMouseDistance) / MaxMouseDistance;
            return InitialOpacity * fraction;
        }

        private void HandleTimerTick(object sender, EventArgs e)
        {
            if (!Visible)
            {
                m_timer.Stop();
                return;
            }
            Rectangle bounds = Bounds;
            Point mouse = Control.MousePosition;
            int dx = Math.Max(Math.Max(bounds.Left - mouse.X, 0), mouse.X - bounds.Right);
            int dy = Math.Max(Math.Max(bounds.Top - mouse.Y, 0), mouse.Y - bounds.Bottom);
            double distance = Math.Sqrt(dx * dx + dy * dy);
            if (distance >= MaxMouseDistance)
            {
                Close();
                return;
            }
            Opacity = OpacityAt(distance);
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            var args = new KeyEventArgs(keyData);
            DialogKey?.Invoke(this, args);
            if (args.Handled)
                return true;
            return base.ProcessDialogKey(keyData);
        }

        protected override void OnClosed(ToolStripDropDownClosedEventArgs e)
        {
            m_timer.Stop();
            base.OnClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
