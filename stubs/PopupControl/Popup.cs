// Stand-in for the PopupControl library's Popup: a drop-down window that hosts any WinForms
// control and closes when focus leaves it. Only the members the calnera code calls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PopupControl
{
    /// <summary>Opening and closing animations; the stand-in shows and hides without animation.</summary>
    [Flags]
    public enum PopupAnimations
    {
        None = 0,
        LeftToRight = 1,
        RightToLeft = 2,
        TopToBottom = 4,
        BottomToTop = 8,
        Center = 16,
        Slide = 0x40000,
        Blend = 0x80000,
        Roll = 0x100000,
        SystemDefault = 0x200000
    }

    /// <summary>
    /// Shows <see cref="Content"/> in a drop-down under a control or area. Closing raises the
    /// drop-down's Closed event.
    /// </summary>
    [ToolboxItem(false)]
    public class Popup : ToolStripDropDown
    {
        private readonly ToolStripControlHost m_host;

        public Popup(Control content)
        {
            if (content == null)
                throw new ArgumentNullException("content");
            Content = content;
            FocusOnOpen = true;
            AutoSize = false;
            DoubleBuffered = true;
            ResizeRedraw = true;
            Padding = Padding.Empty;
            Margin = Padding.Empty;
            m_host = new ToolStripControlHost(content) { AutoSize = false, Margin = Padding.Empty, Padding = Padding.Empty };
            Size = content.Size + Padding.Size;
            content.Location = Point.Empty;
            Items.Add(m_host);
            content.Disposed += (s, e) => Close();
        }

        public Control Content { get; private set; }

        /// <summary>Moves the focus into the content when the popup opens.</summary>
        public bool FocusOnOpen { get; set; }

        /// <summary>Lets the user resize the popup.</summary>
        public bool Resizable { get; set; }

        public PopupAnimations ShowingAnimation { get; set; }

        public PopupAnimations HidingAnimation { get; set; }

        public int AnimationDuration { get; set; }

        /// <summary>Shows the popup below <paramref name="control"/>.</summary>
        public void Show(Control control)
        {
            if (control == null)
                throw new ArgumentNullException("control");
            Show(control, control.ClientRectangle);
        }

        /// <summary>Shows the popup below <paramref name="area"/> (client coordinates of <paramref name="control"/>).</summary>
        public void Show(Control control, Rectangle area)
        {
            if (control == null)
                throw new ArgumentNullException("control");
            Point location = control.PointToScreen(new Point(area.Left, area.Bottom));
            Rectangle screen = Screen.FromControl(control).WorkingArea;
            if (location.X + Size.Width > screen.Right)
                location.X = screen.Right - Size.Width;
            if (location.Y + Size.Height > screen.Bottom)
                location.Y = location.Y - Size.Height - area.Height;
            location = control.PointToClient(location);
            Show(control, location, ToolStripDropDownDirection.BelowRight);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (m_host != null)
            {
                Content.MinimumSize = Size - Padding.Size;
                Content.MaximumSize = Size - Padding.Size;
                Content.Size = Size - Padding.Size;
                m_host.Size = Size - Padding.Size;
            }
        }

        protected override void OnOpened(EventArgs e)
        {
            if (FocusOnOpen)
                Content.Focus();
            base.OnOpened(e);
        }
    }
}
