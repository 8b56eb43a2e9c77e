using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// ParentControlDesigner lets child controls be dropped onto the panel in the designer.
    /// </summary>
    [Designer("System.Windows.Forms.Design.ParentControlDesigner, System.Design", typeof(IDesigner))]
    public class HighlightablePanel : UserControl
    {
        private bool m_selected;
        private bool m_useHighlighting;
        private bool m_hovered;
        private bool m_clicked;

        /// <summary>
        /// The filter sees mouse messages for the whole application, so hover and click are tracked
        /// even when the pointer is over child controls.
        /// </summary>
        private MouseMoveMessageFilter m_mouseMessageFilter = new MouseMoveMessageFilter();
         
        public HighlightablePanel() : base()
        {
            // Transparent by default so it blends in until it is highlighted.
            this.BackColor = Color.Transparent;
            UseHighlighting = true;

            this.ResizeRedraw = true;

            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public bool Selected
        {
            get
            {
                return this.m_selected;
            }
            set
            {
                if (this.m_selected != value)
                {
                    this.m_selected = value;
                    this.Refresh();
                }
            }
        }

        public bool UseHighlighting
        {
            get
            {
                return this.m_useHighlighting;
            }
            set
            {
                if (this.m_useHighlighting != value)
                {
                    this.m_useHighlighting = value;
                    this.Refresh();
                }
            }
        }

        internal bool Hovered
        {
            get
            {
                return this.m_hovered;
            }
            set
            {
                if (this.m_hovered != value)
                {
                    // Shortcut: If mouse is over control and the mouse button is still down,
                    // do nothing as we were just moving the mouse while clicking
                    // the OnclickEvent was missed, so fix it
                    if (value && (MouseButtons != MouseButtons.None) && (!Clicked))
                    {
                        return;
                    }
                    this.m_hovered = value;
                    this.Refresh();
                }
            }
        }

        internal bool Clicked
        {
            get
            {
                return this.m_clicked;
            }
            set
            {
                if (value != this.m_clicked)
                {
                    this.m_clicked = value;
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Fires Click only if the press began inside the panel, then resets the pressed state.
        /// </summary>
        internal void RaiseClick()
        {
            if (Clicked)
            {
                this.OnClick(EventArgs.Empty);
                Clicked = false;
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            this.m_mouseMessageFilter.TargetControl = this;
            // Registered per handle. Recreating the handle removes the filter and adds it again,
            // which keeps exactly one registration.
            Application.AddMessageFilter(this.m_mouseMessageFilter);    
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            // Must be removed, or the application-wide filter keeps the panel alive and keeps
            // calling into a panel that has no handle.
            Application.RemoveMessageFilter(this.m_mouseMessageFilter);                                
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!UseHighlighting)
            {
                base.OnPaint(e);
                return;
            }
            
            if (Application.RenderWithVisualStyles)
            {
                System.Windows.Forms.VisualStyles.VisualStyleElement element
                    = System.Windows.Forms.VisualStyles.VisualStyleElement.ToolBar.Button.Normal;

                // Priority: pressed over a hovered press, then a press dragged out shown as hot,
                // then hover with selection, hover, selection, and otherwise normal.
                if (Hovered && Clicked)
                {
                    element = System.Windows.Forms.VisualStyles.VisualStyleElement.ToolBar.Button.Pressed;
                }
                else
                {
                    if (!Hovered && Clicked)
                    {
                        element = System.Windows.Forms.VisualStyles.VisualStyleElement.ToolBar.Button.Hot;
                    }
                    else
                    {
                        if (Hovered && Selected)
                        {
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.ToolBar.Button.HotChecked;
                        }
                        else
                        {
                            if (Hovered)
                            {
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.ToolBar.Button.Hot;
                            }
                            else
                            {
                                if (Selected)
                                {
                                    element = System.Windows.Forms.VisualStyles.VisualStyleElement.ToolBar.Button.Checked;
                                }
                            }
                        }
                    }
                }

                System.Windows.Forms.VisualStyles.VisualStyleRenderer vsr = new System.Windows.Forms.VisualStyles.VisualStyleRenderer(element);

                vsr.DrawBackground(e.Graphics, ClientRectangle, e.ClipRectangle);
            }
            else
            {
                // Without visual styles only hover is shown. This path reads Parent, so it needs a
                // parent.
                using (Brush bg = new SolidBrush(Hovered ? SystemColors.Highlight : Parent.BackColor))
                {
                    e.Graphics.FillRectangle(bg, ClientRectangle);
                }
            }
        }
    }

    // Message filter that watches the mouse for hovering over,
    // pressing and releasing on the target HighlightablePanel.
    internal class MouseMoveMessageFilter : IMessageFilter
    {
        /// <summary>
        /// Must be set before the filter is added; every message handler reads it.
        /// </summary>
        public HighlightablePanel TargetControl { get; set; }

        // Listen for mouse messages
        public bool PreFilterMessage(ref Message m)
        {
            int msg = m.Msg;
            if (msg == (int)Win32.Msgs.WM_MOUSEMOVE)
            {
                // The test uses the current cursor position, not the message's coordinates,
                // because the message may be meant for another window.
                if (TargetControl.ClientRectangle.Contains(
                             TargetControl.PointToClient(Control.MousePosition)))
                {
                    TargetControl.Hovered = true;
                }
                else
                {
                    TargetControl.Hovered = false;
                }
            }
            if (msg == (int)Win32.Msgs.WM_LBUTTONDOWN)
            {
                if (TargetControl.ClientRectangle.Contains(
                    TargetControl.PointToClient(Control.MousePosition)))
                {
                    TargetControl.Clicked = true;
                }
            }
            if (msg == (int)Win32.Msgs.WM_LBUTTONUP)
            {
                if (TargetControl.ClientRectangle.Contains(
                      TargetControl.PointToClient(Control.MousePosition)))
                {
                    if (m.HWnd == TargetControl.Handle)
                    {
                        // The panel's own mouse-up handling raises Click for its own window.
                        TargetControl.Clicked = false;
                    }
                    else
                    {
                        TargetControl.RaiseClick();
                    }
                    TargetControl.Hovered = true;
                }
                else
                {
                    // Release outside the panel cancels the press without a click.
                    TargetControl.Clicked = false;
                }
            }
            // Always false, so messages still reach their own windows. The filter only watches.
            return false;
        } // end PreFilterMessage
    }
}
