using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// Like System.Windows.Forms.MenuStrip but acts properly on the first click if
    /// the containing window is not activated.
    /// </summary>
    /// <remarks>
    /// Updating the stock MenuStrip to match the behavior of our custom ToolBars.
    /// </remarks>
    [ToolboxBitmap(typeof(MenuStrip))]
    [System.ComponentModel.Description("Like System.Windows.Forms.MenuStrip but acts properly on the first click if the containing window is not activated.")]
    public class BrowserMenuStrip : MenuStrip
    {
        /// <summary>
        /// Win32 message and return-code values for WM_MOUSEACTIVATE, the same as in
        /// BrowserToolStrip.
        /// </summary>
        internal const int WM_MOUSEACTIVATE = 0x0021;
        internal const uint MA_ACTIVATE = 1;
        internal const uint MA_ACTIVATEANDEAT = 2;
        internal const uint MA_NOACTIVATE = 3;
        internal const uint MA_NOACTIVATEANDEAT = 4;

        public BrowserMenuStrip()
            : base()
        {
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first so that its result can be replaced.
            base.WndProc(ref m);

            // Turning MA_ACTIVATEANDEAT into MA_ACTIVATE keeps the activating click, so a menu
            // opens on the first click into an inactive window.
            if (m.Msg == WM_MOUSEACTIVATE && m.Result == (IntPtr)MA_ACTIVATEANDEAT) {
                // Modify return code for WM_MOUSEACTIVATE to work properly w/inactive parents
                // This is a documented solution offered by Microsoft.
                m.Result = (IntPtr)MA_ACTIVATE;
            }
        }
    }
}
