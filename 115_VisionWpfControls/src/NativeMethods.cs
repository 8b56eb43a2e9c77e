/*
 * Declares user32 interop for window handles: the constants are passed to the imported functions
 * to read and change a window's style bits, reposition or refresh its frame without moving it,
 * send it messages, and add entries to its system menu.
 */
using System;
using System.Runtime.InteropServices;

namespace Vision.Wpf.Controls;

internal class NativeMethods
{
    public const int IDM_DOCKPALETTE = 1000;

    /// <summary>
    /// The values are combined as a bit mask for AppendMenu's uFlags, which is why the enum carries
    /// Flags and uses uint like the native parameter.
    /// </summary>
    [Flags]
    internal enum MenuFlags : uint
    {
        MF_STRING = 0,
        MF_BYPOSITION = 0x00000400,
        MF_SEPARATOR = 0x00000800,
        MF_REMOVE = 0x00001000
    }

    internal const int WM_SYSCOMMAND = 274;
    internal const int WM_HELP = 0x0053;
    internal const int GWL_STYLE = -16;
    internal const int GWL_EXSTYLE = -20;

    internal const int WS_MAXIMIZEBOX = 0x10000;
    internal const int WS_MINIMIZEBOX = 0x20000;
    internal const uint SWP_NOSIZE = 0x0001;
    internal const uint SWP_NOMOVE = 0x0002;
    internal const uint SWP_NOZORDER = 0x0004;
    internal const uint SWP_FRAMECHANGED = 0x0020;
    internal const int WS_EX_DLGMODALFRAME = 0x0001;
    internal const uint WM_SETICON = 0x0080;

    [DllImport("user32.dll")]
    internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    internal static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    /// <summary>
    /// SetLastError lets callers read the Win32 error code through Marshal.GetLastWin32Error after
    /// a false return.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll")]
    internal static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    internal static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

    /// <summary>
    /// CharSet.Auto marshals lpNewItem as a wide-character string and binds to the Unicode
    /// AppendMenu entry point on current Windows.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    internal static extern bool AppendMenu(IntPtr hMenu, MenuFlags uFlags, uint uIDNewItem, string lpNewItem);
}
