/*
 * A Window that lets markup show or hide the minimize button, the maximize button and the
 * title-bar icon by editing native Win32 window styles, and that can swallow WM_HELP. A null
 * property leaves its style bit as Windows set it. Before the native handle exists, the update
 * methods return early, so OnSourceInitialized applies the settings. Later changes apply at once
 * through the property-changed callbacks.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Vision.Wpf.Controls;

public class VisionWindow : Window
{
    static VisionWindow()
    {
        ShowMinimizeButtonProperty = DependencyProperty.Register(nameof(ShowMinimizeButton), typeof(bool?), typeof(VisionWindow),
                new PropertyMetadata(OnShowMinimizeButtonChanged));

        // Like ShowMinimizeButton, this has no default in its metadata, so it starts as null and
        // leaves the style untouched.
        ShowMaximizeButtonProperty = DependencyProperty.Register(nameof(ShowMaximizeButton), typeof(bool?), typeof(VisionWindow),
                new PropertyMetadata(OnShowMaximizeButtonChanged));

        // ShowIcon defaults to true, so the dialog-frame bit is cleared when the handle is created
        // unless the property is set to null or false.
        ShowIconProperty = DependencyProperty.Register(nameof(ShowIcon), typeof(bool?), typeof(VisionWindow),
                new PropertyMetadata(true, OnShowIconChanged));

        // The theme looks up this window's default style by the VisionWindow type.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(VisionWindow), new FrameworkPropertyMetadata(typeof(VisionWindow)));
    }

    #region Window Style

    /// <summary>
    /// If true, show the window minimize button; if false, hides it; if null, uses the default window style settings
    /// </summary>
    public bool? ShowMinimizeButton
    {
        get => (bool?)GetValue(ShowMinimizeButtonProperty);
        set => SetValue(ShowMinimizeButtonProperty, value);
    }

    public static readonly DependencyProperty ShowMinimizeButtonProperty;

    private static void OnShowMinimizeButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((VisionWindow)d).UpdateWindowStyle();
    }

    /// <summary>
    /// If true, show the window maximize button; if false, hides it; if null, uses the default window style settings
    /// </summary>
    public bool? ShowMaximizeButton
    {
        get => (bool?)GetValue(ShowMaximizeButtonProperty);
        set => SetValue(ShowMaximizeButtonProperty, value);
    }

    public static readonly DependencyProperty ShowMaximizeButtonProperty;

    private static void OnShowMaximizeButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((VisionWindow)d).UpdateWindowStyle();
    }

    /// <summary>
    /// If true, show application icon; if false, hides it; if null, uses the default window style settings
    /// </summary>
    public bool? ShowIcon
    {
        get => (bool?)GetValue(ShowIconProperty);
        set => SetValue(ShowIconProperty, value);
    }

    public static readonly DependencyProperty ShowIconProperty;

    /// <summary>
    /// Websites that use the widgets are not allowed to send WM_HELP message as it causes unwanted behaviour like showing some unexpected help popups.
    /// </summary>
    public bool SupressWmHelp { get; set; } = false;

    private static void OnShowIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((VisionWindow)d).UpdateWindowStyleEx();
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        UpdateWindowStyle();
        UpdateWindowStyleEx();
        // SupressWmHelp is read only here, once, so it must be set before the handle is created.
        // Changing it later neither adds nor removes the hook.
        if (SupressWmHelp)
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(HandleWmHelp));
        }
    }

    private void UpdateWindowStyle()
    {
        var hwnd = new WindowInteropHelper(this).Handle;
        // The handle is zero until the native window exists.
        if (hwnd == IntPtr.Zero)
            return;

        var cur_style = NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_STYLE);
        // Bits are changed on a copy, and SetWindowLong is called only when the result differs.
        var new_style = cur_style;

        // For example, if the current style has WS_MINIMIZEBOX set and ShowMinimizeButton is
        // false, the bit is cleared, the styles differ, and the new style is written.
        if (ShowMinimizeButton is not null)
        {
            if (ShowMinimizeButton.Value)
                new_style |= NativeMethods.WS_MINIMIZEBOX;
            else
                new_style &= ~NativeMethods.WS_MINIMIZEBOX;
        }

        if (ShowMaximizeButton is not null)
        {
            if (ShowMaximizeButton.Value)
                new_style |= NativeMethods.WS_MAXIMIZEBOX;
            else
                new_style &= ~NativeMethods.WS_MAXIMIZEBOX;
        }

        if (cur_style != new_style)
            NativeMethods.SetWindowLong(hwnd, NativeMethods.GWL_STYLE, new_style);
    }

    private void UpdateWindowStyleEx()
    {
        var hwnd = new WindowInteropHelper(this).Handle;
        if (hwnd == IntPtr.Zero)
            return;

        var cur_style = NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE);
        var new_style = cur_style;

        if (ShowIcon is not null)
        {
            // WS_EX_DLGMODALFRAME gives a dialog frame with no icon. Setting it hides the icon and
            // clearing it restores the normal frame.
            if (ShowIcon.Value)
                new_style &= ~NativeMethods.WS_EX_DLGMODALFRAME;
            else
                new_style |= NativeMethods.WS_EX_DLGMODALFRAME;
        }

        if (cur_style != new_style)
        {
            NativeMethods.SetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE, new_style);
            // SWP_FRAMECHANGED makes Windows recompute and redraw the frame so the new extended
            // style shows. The other flags keep the size, position and z-order unchanged.
            NativeMethods.SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOZORDER | NativeMethods.SWP_FRAMECHANGED);

            if (ShowIcon is false)
            {
                // Clears both the big (wParam 1) and small (wParam 0) icons by sending a null
                // handle, so no icon set earlier stays drawn.
                NativeMethods.SendMessage(hwnd, NativeMethods.WM_SETICON, new IntPtr(1), IntPtr.Zero);
                NativeMethods.SendMessage(hwnd, NativeMethods.WM_SETICON, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }

    /// <summary>
    /// Marks WM_HELP as handled so no further processing happens for it. Every other message passes
    /// through unchanged, and the hook always returns zero.
    /// </summary>
    public static IntPtr HandleWmHelp(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == NativeMethods.WM_HELP)
            handled = true;
        return IntPtr.Zero;
    }
    #endregion
}
