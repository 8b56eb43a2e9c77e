using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// Like System.Windows.Forms.ToolStrip but acts properly on the first click if
    /// the containing window is not activated.
    /// </summary>
    /// <remarks>
    /// Updating the stock ToolStrip to match the behavior of our custom ToolBars.
    /// </remarks>
    [ToolboxBitmap(typeof(ToolStrip))]
    [Description("Like System.Windows.Forms.ToolStrip but acts properly on the first click if the containing window is not activated.")]
    public class BrowserToolStrip : ToolStrip
    {
        /// <summary>
        /// Win32 message and return-code values for WM_MOUSEACTIVATE.
        /// </summary>
        internal const int WM_MOUSEACTIVATE = 0x0021;
        internal const uint MA_ACTIVATE = 1;
        internal const uint MA_ACTIVATEANDEAT = 2;
        internal const uint MA_NOACTIVATE = 3;
        internal const uint MA_NOACTIVATEANDEAT = 4;

        public BrowserToolStrip()
            : base()
        {
        }

        public BrowserToolStrip(ToolStripItem[] items)
            : base(items)
        {
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first so that its result for the message can be inspected and
            // replaced.
            base.WndProc(ref m);

            // MA_ACTIVATEANDEAT throws away the click that activates the window; MA_ACTIVATE
            // activates it and still delivers the click, so an item works on the first click.
            if (m.Msg == WM_MOUSEACTIVATE && m.Result == (IntPtr)MA_ACTIVATEANDEAT) {
                // Modify return code for WM_MOUSEACTIVATE to work properly w/inactive parents
                // This is a documented solution offered by Microsoft.
                m.Result = (IntPtr)MA_ACTIVATE;
            }
        }
    }
}
