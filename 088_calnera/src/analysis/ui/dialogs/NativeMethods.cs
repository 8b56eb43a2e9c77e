/*
 * Applies the "explorer" theme to a control's native window via uxtheme's SetWindowTheme, skipping
 * controls whose window handle does not exist yet.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace calnera.analysis.ui.dialogs
{
    class NativeMethods
    {
        [DllImport("uxtheme.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);

        public static void SetExplorerWindowTheme(Control control)
        {
            // Reading Handle would create the window, so controls without one are left unthemed;
            // call again after their handle exists.
            if (control.IsHandleCreated)
                SetWindowTheme(control.Handle, "explorer", null);
        }
    }
}
