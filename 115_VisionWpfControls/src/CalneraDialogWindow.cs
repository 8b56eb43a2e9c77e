/*
 * A dialog window that exposes bindable slots for a button collection, a main instruction, help
 * text and a notification, and adjusts the native Win32 frame once a window handle exists.
 * UpdateWindowStyle runs from OnSourceInitialized and again whenever ShowMaximizeButton changes.
 * Before the handle exists it returns early, so a value set in XAML is applied by the
 * source-initialized call. Each pass removes the minimize box, sets or clears the maximize box,
 * and adds the modal dialog frame extended style.
 */
using System.Windows;
using System.Windows.Interop;
using System.Collections.ObjectModel;

namespace Vision.Wpf.Controls;

public class CalneraDialogWindow : Window
{
	private const int GWL_STYLE = -16;
	private const int GWL_EXSTYLE = -20;
	private const int WS_MINIMIZEBOX = 0x20000;
	private const int WS_MAXIMIZEBOX = 0x10000;
	private const int WS_EX_DLGMODALFRAME = 0x0001;
	private const uint WM_SETICON = 0x0080;
	private const int ICON_BIG = 1;

	public static readonly DependencyProperty DialogButtonsProperty = 
		DependencyProperty.Register(nameof(DialogButtons), typeof(ObservableCollection<UIElement>), typeof(CalneraDialogWindow), new PropertyMetadata(null));

	public ObservableCollection<UIElement>? DialogButtons
	{
		get { return (ObservableCollection<UIElement>)GetValue(DialogButtonsProperty); }
		set { SetValue(DialogButtonsProperty, value); }
	}

	public static readonly DependencyProperty MainInstructionProperty = 
		DependencyProperty.Register(nameof(MainInstruction), typeof(object), typeof(CalneraDialogWindow), new PropertyMetadata(null));

	public object? MainInstruction
	{
		get { return GetValue(MainInstructionProperty); }
		set { SetValue(MainInstructionProperty, value); }
	}

	public static readonly DependencyProperty HelpTextProperty = 
		DependencyProperty.Register(nameof(HelpText), typeof(object), typeof(CalneraDialogWindow), new PropertyMetadata(null));

	public object? HelpText
	{
		get { return GetValue(HelpTextProperty); }
		set { SetValue(HelpTextProperty, value); }
	}

	public static readonly DependencyProperty NotificationProperty = 
		DependencyProperty.Register(nameof(Notification), typeof(object), typeof(CalneraDialogWindow), new PropertyMetadata(null));

	public object? Notification
	{
		get { return GetValue(NotificationProperty); }
		set { SetValue(NotificationProperty, value); }
	}

	public static readonly DependencyProperty ShowMaximizeButtonProperty = 
		DependencyProperty.Register(nameof(ShowMaximizeButton), typeof(bool), typeof(CalneraDialogWindow), new PropertyMetadata(false, OnShowMaximizeButtonChanged));

	public bool ShowMaximizeButton
	{
		get { return (bool)GetValue(ShowMaximizeButtonProperty); }
		set { SetValue(ShowMaximizeButtonProperty, value); }
	}

	static CalneraDialogWindow()
	{
		// Makes WPF look up the default style keyed by this type rather than the one for Window.
		DefaultStyleKeyProperty.OverrideMetadata(typeof(CalneraDialogWindow), new FrameworkPropertyMetadata(typeof(CalneraDialogWindow)));
	}

	public CalneraDialogWindow()
	{
		// The registered default is null, so each window gets its own collection here rather than
		// sharing one.
		DialogButtons = [];
		MinWidth = 448;
		MinHeight = 200;
	}

	protected override void OnSourceInitialized(System.EventArgs e)
	{
		base.OnSourceInitialized(e);
		UpdateWindowStyle();
	}

	private static void OnShowMaximizeButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		var window = (CalneraDialogWindow)d;
		window.UpdateWindowStyle();
	}

	private void UpdateWindowStyle()
	{
		// The handle stays zero until the window's HwndSource exists, which is why the call is
		// repeated from OnSourceInitialized.
		var hwnd = new WindowInteropHelper(this).Handle;
		if (hwnd == IntPtr.Zero)
		{
			return;
		}

		var style = NativeMethods.GetWindowLong(hwnd, GWL_STYLE);

		// The minimize box is cleared on every pass, whatever the property says.
		var newStyle = style & ~WS_MINIMIZEBOX;

		if (ShowMaximizeButton)
		{
			newStyle |= WS_MAXIMIZEBOX;
		}
		else
		{
			newStyle &= ~WS_MAXIMIZEBOX;
		}

		// The native style is written only when a bit actually changed.
		if (style != newStyle)
		{
			NativeMethods.SetWindowLong(hwnd, GWL_STYLE, newStyle);
		}

		var styleEx = NativeMethods.GetWindowLong(hwnd, GWL_EXSTYLE);
		var newStyleEx = styleEx | WS_EX_DLGMODALFRAME;
		// True only on the first pass, while the modal frame bit is still unset; the big icon is
		// cleared, then the small one (wParam zero), before the extended style is written.
		if (styleEx != newStyleEx)
		{
			NativeMethods.SendMessage(hwnd, WM_SETICON, new(ICON_BIG), IntPtr.Zero);
			NativeMethods.SendMessage(hwnd, WM_SETICON, IntPtr.Zero, IntPtr.Zero);
			NativeMethods.SetWindowLong(hwnd, GWL_EXSTYLE, newStyleEx);
		}
	}
}
