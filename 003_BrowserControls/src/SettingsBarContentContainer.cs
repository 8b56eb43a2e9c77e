/*
 * A flow panel that keeps its width equal to its preferred width as children are added or removed,
 * and keeps its height unchanged. It vertically centres each non-docked child by giving it equal
 * top and bottom margins. Whenever the client height changes, it centres the children again, with
 * m_height holding the last height it centred for.
 */
namespace BrowserControls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class SettingsBarContentContainer : FlowLayoutPanel
    {
        private int m_height;

        protected override void OnControlAdded(ControlEventArgs e)
        {
            this.centerVertically(e.Control);
            this.adjustWidth();
            base.OnControlAdded(e);
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            this.adjustWidth();
            base.OnControlRemoved(e);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // adjustWidth also triggers Resize, but it keeps the height, so this check skips
            // re-centring on width-only changes.
            if (this.ClientSize.Height != m_height)
            {
                foreach (Control control in this.Controls)
                {
                    this.centerVertically(control);
                }
                m_height = ClientSize.Height;
            }
        }

        protected void centerVertically(System.Windows.Forms.Control control)
        {
            if (control.Dock != DockStyle.None)
            {
                return;
            }
            // For example, height 37 and a child of 22 gives (37 - 22) / 2 = 7 for both margins,
            // and the odd leftover pixel goes below the child.
            int marginY = (this.ClientSize.Height - control.Height) / 2;
            control.Margin = new System.Windows.Forms.Padding(control.Margin.Left, marginY, control.Margin.Right, marginY);
            return;
        }

        protected void adjustWidth()
        {
            System.Drawing.Size s = this.PreferredSize;
            // Only the width follows PreferredSize; the left and right margins kept above still
            // count toward that width.
            this.Size = new System.Drawing.Size(s.Width, this.Height);
            return;
        }
    }
}
