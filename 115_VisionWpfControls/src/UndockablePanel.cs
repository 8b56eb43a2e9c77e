/*
 * Moves a panel's children into a floating UndockedWindow and back, driven by the two-way
 * IsUndocked property: true runs Undock and false runs Dock. Floating windows are shared through a
 * static dictionary keyed by GroupKey, so panels with equal keys reuse one window. The panel that
 * undocks last takes that window over, and the previous owner's children are handed back to it.
 * When a window loads, an item is appended to its system menu, and a window-procedure hook turns
 * that item's command into IsUndocked = false. Each window move is written back to UndockPosition,
 * and a change to UndockPosition moves the group's window.
 */
namespace Vision.Wpf.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;

    public class UndockablePanel : Panel
    {
        #region Dependency Properties

        /// <summary>
        /// Two-way by default, so a bound flag follows docking done from the window's system menu.
        /// </summary>
        public static readonly DependencyProperty IsUndockedProperty = DependencyProperty.Register("IsUndocked", typeof(bool), typeof(UndockablePanel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsFloatingChanged));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(UndockablePanel), new PropertyMetadata(null));

        /// <summary>
        /// Coerced so that null or an empty string becomes a new Guid, which gives each ungrouped
        /// panel its own dictionary entry.
        /// </summary>
        public static readonly DependencyProperty GroupKeyProperty = DependencyProperty.Register("GroupKey", typeof(object), typeof(UndockablePanel),
            new PropertyMetadata(null, GroupKeyChanged, CoerceGroupKey));

        /// <summary>
        /// Position of the floating window in device-independent units; null means the window opens
        /// over the panel's own screen location.
        /// </summary>
        public static readonly DependencyProperty UndockPositionProperty = DependencyProperty.Register("UndockPosition", typeof(Point?), typeof(UndockablePanel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, UndockPositionChanged));

        /// <summary>
        /// Used as the window's minimum size and, when resizing is off or the panel is smaller, as
        /// its initial size.
        /// </summary>
        public static readonly DependencyProperty UndockedMinWidthProperty = DependencyProperty.Register("UndockedMinWidth", typeof(double), typeof(UndockablePanel),
            new PropertyMetadata(0.0));

        public static readonly DependencyProperty UndockedMinHeightProperty = DependencyProperty.Register("UndockedMinHeight", typeof(double), typeof(UndockablePanel),
            new PropertyMetadata(0.0));

        public static readonly DependencyProperty CanResizeUndockedProperty = DependencyProperty.Register("CanResizeUndocked", typeof(bool), typeof(UndockablePanel),
            new PropertyMetadata(false));

        public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register("CloseCommand", typeof(ICommand), typeof(UndockablePanel), new PropertyMetadata(null));

        public static readonly DependencyProperty CloseCommandParameterProperty = DependencyProperty.Register("CloseCommandParameter", typeof(object), typeof(UndockablePanel),
            new PropertyMetadata(null));

        #endregion

        #region Fields

        /// <summary>
        /// Win32 system-command message id; WndProc watches for it to detect the appended menu
        /// item.
        /// </summary>
        private const int WmSysCommand = 0x0112;

        /// <summary>
        /// Snapshot of the children moved to the window, needed to put the same elements back when
        /// docking.
        /// </summary>
        private List<UIElement>? undockedChildren;

        /// <summary>
        /// Window that currently holds this panel's children; null while docked.
        /// </summary>
        private UndockedWindow? undockedWindow;

        #endregion

        #region Properties

        /// <summary>
        /// Static and shared by every panel, keyed by the coerced GroupKey. Entries are added on
        /// first undock and removed on dock or when the window is closed.
        /// </summary>
        private static Dictionary<object, UndockedWindow> UndockedWindowGroups { get; } = new();

        /// <summary>
        /// Builds a new list, so callers get a snapshot of the keys that later docking does not
        /// change.
        /// </summary>
        public static List<object> UndockedWindowGroupKeys => [.. UndockedWindowGroups.Keys];

        #endregion

        #region Methods

        /// <summary>
        /// Takes ownership of a window. If another panel owns it, that panel's children are
        /// returned and its hook, Closed handler and state are removed first. ContentOwner is
        /// cleared before prevFloating.IsUndocked is set to false because that set runs
        /// prevFloating's Dock, which then sees it no longer owns the window and returns without
        /// closing the shared window.
        /// </summary>
        public void HookFloatingWindow(UndockedWindow floatingWindow)
        {
            UndockablePanel? prevFloating = floatingWindow.ContentOwner;

            if (prevFloating != null && prevFloating != this)
            {
                // Children must leave the window's grid before they are added back to their panel,
                // because a WPF element can have only one parent.
                floatingWindow.ClearContent();
                prevFloating.SwitchContentBackFromWindow();
                prevFloating.Unhook();

                floatingWindow.Closed -= prevFloating.OnFloatingWindowClosed;
                floatingWindow.ContentOwner = null;

                prevFloating.IsUndocked = false;
                prevFloating.undockedWindow = null;
            }

            SwitchContentToWindow(floatingWindow);
            floatingWindow.ContentOwner = this;
            // The window shares the panel's DataContext, so bindings inside the moved children
            // still resolve.
            floatingWindow.DataContext = DataContext;

            if (!string.IsNullOrEmpty(Title))
            {
                floatingWindow.Title = Title;
            }

            floatingWindow.Loaded += FloatingWindow_Loaded;
            floatingWindow.Closed += OnFloatingWindowClosed;

            undockedWindow = floatingWindow;

            // An already loaded window will not raise Loaded again, so the hook is attached here
            // directly; its system menu keeps the item added at its first load.
            if (floatingWindow.IsLoaded)
            {
                Hook();
            }
        }

        internal void Unhook()
        {
            // The handle is zero until the native window exists, and then there is no hook to
            // remove.
            IntPtr handle = new WindowInteropHelper(undockedWindow).Handle;

            if (handle == IntPtr.Zero)
            {
                return;
            }

            HwndSource source = HwndSource.FromHwnd(handle);
            source.RemoveHook(WndProc);
        }

        private void Hook()
        {
            IntPtr handle = new WindowInteropHelper(undockedWindow).Handle;

            if (handle == IntPtr.Zero)
            {
                return;
            }

            HwndSource source = HwndSource.FromHwnd(handle);
            source.AddHook(WndProc);
        }

        /// <summary>
        /// Sizes the panel to the largest width and the largest height among its children, each
        /// measured with the full available size, because all children share one rectangle.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = new();

            foreach (UIElement child in InternalChildren)
            {
                child.Measure(availableSize);

                Size itemSize = child.DesiredSize;

                if (itemSize.Width > size.Width)
                {
                    size.Width = itemSize.Width;
                }
                if (itemSize.Height > size.Height)
                {
                    size.Height = itemSize.Height;
                }
            }

            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Every child is arranged over the whole panel area, so the children overlap.
            foreach (object child in InternalChildren)
            {
                ((UIElement)child).Arrange(new Rect(finalSize));
            }
            return finalSize;
        }

        private static void IsFloatingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UndockablePanel panel = (UndockablePanel)d;

            if (panel.IsUndocked)
            {
                panel.Undock();
            }
            else
            {
                panel.Dock();
            }
        }

        private static void UndockPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UndockablePanel panel = (UndockablePanel)d;

            // There is nothing to move without both a position and a key.
            if (!panel.UndockPosition.HasValue || panel.GroupKey == null)
            {
                return;
            }

            if (UndockedWindowGroups.TryGetValue(panel.GroupKey, out UndockedWindow undockedWindow))
            {
                // Comparing whole-number parts avoids writing back values that differ only in
                // fractions. Moving the window writes UndockPosition through OnLocationChanged,
                // and this check keeps that round trip from setting Left and Top again. Example:
                // Left 120.4 and X 120.0 both truncate to 120, so nothing is set.
                if ((int)undockedWindow.Left != (int)panel.UndockPosition.Value.X)
                {
                    undockedWindow.Left = panel.UndockPosition.Value.X;
                }

                if ((int)undockedWindow.Top != (int)panel.UndockPosition.Value.Y)
                {
                    undockedWindow.Top = panel.UndockPosition.Value.Y;
                }
            }
        }

        private static void GroupKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        private static object CoerceGroupKey(DependencyObject d, object value)
        {
            // Null and an empty string both get a fresh Guid; any other value, including a
            // whitespace string, is kept.
            if (value == null || (value is string strValue && strValue == string.Empty))
            {
                return Guid.NewGuid();
            }

            return value;
        }

        /// <summary>
        /// Re-adds the children saved by SwitchContentToWindow, in their original order.
        /// </summary>
        private void SwitchContentBackFromWindow()
        {
            foreach (UIElement child in undockedChildren)
            {
                Children.Add(child);
            }
        }

        private void SwitchContentToWindow(UndockedWindow floatingWindow)
        {
            // The children are copied before Clear runs on the next line.
            undockedChildren = Children.Cast<UIElement>().ToList();

            Children.Clear();

            // If another panel still owns the window, its children are returned before this
            // panel's children are placed.
            if (floatingWindow.ContentOwner != null && floatingWindow.ContentOwner != this)
            {
                floatingWindow.ContentOwner.SwitchContentBackFromWindow();
                floatingWindow.ClearContent();
            }

            floatingWindow.SetContent(undockedChildren);
        }

        /// <summary>
        /// Sets IsUndocked to false when the system-menu item with id 1000, appended in
        /// FloatingWindow_Loaded, is chosen. The message is left unhandled and zero is returned, so
        /// default processing still runs.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WmSysCommand)
            {
                if (wParam.ToInt32() == 1000)
                {
                    IsUndocked = false;
                }
            }
            return IntPtr.Zero;
        }

        private void FloatingWindow_Loaded(object? sender, RoutedEventArgs e)
        {
            IntPtr windowHandle = new WindowInteropHelper(undockedWindow).Handle;
            HwndSource.FromHwnd(windowHandle);

            // Passing false returns the window's own system menu for editing instead of resetting
            // it.
            IntPtr systemMenu = NativeMethods.GetSystemMenu(windowHandle, false);

            NativeMethods.AppendMenu(systemMenu, NativeMethods.MenuFlags.MF_SEPARATOR, 0, string.Empty);
            NativeMethods.AppendMenu(systemMenu, NativeMethods.MenuFlags.MF_STRING, 1000, "Dock Panel to Sidebar");

            // Hooking here covers windows that were not yet loaded when HookFloatingWindow ran.
            Hook();
        }

        private void Undock()
        {
            // Forces coercion so that a null or empty GroupKey becomes a Guid before the lookup.
            // The stored key is then reused on later undocks.
            CoerceValue(GroupKeyProperty);

            bool isNew = false;

            // An existing window for the key is reused and only hooked. Otherwise a new window is
            // created, sized, placed and registered.
            if (!UndockedWindowGroups.TryGetValue(GroupKey, out UndockedWindow? fw))
            {
                isNew = true;
                fw = new UndockedWindow();

                if (UndockPosition != null)
                {
                    fw.Left = UndockPosition.Value.X;
                    fw.Top = UndockPosition.Value.Y;
                }
                else
                {
                    // PointToScreen gives device pixels, and dividing by the DPI scale converts
                    // them to the device-independent units that Left and Top use. Example: at 150%
                    // scaling, a screen X of 300 becomes Left 200.
                    Point locationFromScreen = PointToScreen(new Point(0, 0));
                    DpiScale dpi = VisualTreeHelper.GetDpi(this);

                    fw.Left = locationFromScreen.X / dpi.DpiScaleX;
                    fw.Top = locationFromScreen.Y / dpi.DpiScaleY;
                }

                fw.MinWidth = UndockedMinWidth;
                fw.MinHeight = UndockedMinHeight;

                // The panel's current size is kept only when resizing is allowed and that size
                // exceeds the minimum; otherwise the minimum is used. Example: with
                // CanResizeUndocked false, ActualWidth 400 and UndockedMinWidth 250, the width is
                // 250.
                double width = ActualWidth > UndockedMinWidth && CanResizeUndocked ? ActualWidth : UndockedMinWidth;
                double height = ActualHeight > UndockedMinHeight && CanResizeUndocked ? ActualHeight : UndockedMinHeight;

                fw.Width = width;
                fw.Height = height;

                fw.ResizeMode = CanResizeUndocked ? ResizeMode.CanResize : ResizeMode.NoResize;
                // A fixed-size window sizes its height to its content, while a resizable one keeps
                // the manual size set above.
                fw.SizeToContent = CanResizeUndocked ? SizeToContent.Manual : SizeToContent.Height;
                fw.Background = Background;

                UndockedWindowGroups.Add(GroupKey, fw);
            }

            HookFloatingWindow(fw);

            // The window is opened only when it is new or hidden; a visible shared window is
            // simply taken over.
            if (isNew || fw.Visibility == Visibility.Hidden)
            {
                FloatingWindowManager.Instance.OpenWindow(fw);
            }

            if (!IsUndocked)
            {
                IsUndocked = true;
            }
        }

        private void Dock()
        {
            // Docking only acts while this panel owns a window; a panel whose window was taken
            // over by another has nothing to dock.
            if (undockedWindow == null)
            {
                return;
            }

            if (undockedWindow.ContentOwner != this)
            {
                return;
            }

            // Saves the window position so that the next Undock reopens the window at the same
            // place.
            UndockPosition = new Point(undockedWindow.Left, undockedWindow.Top);

            if (undockedWindow == null)
            {
                return;
            }

            // Content is cleared from the window before it is re-added here, because an element
            // cannot have two parents.
            undockedWindow.ClearContent();
            SwitchContentBackFromWindow();
            // Detached before Close, so this programmatic close does not run
            // OnFloatingWindowClosed and its CloseCommand.
            undockedWindow.Closed -= OnFloatingWindowClosed;
            undockedWindow.Close();
            UndockedWindowGroups.Remove(GroupKey);

            undockedWindow = null;
        }

        /// <summary>
        /// Runs when the window closes other than through Dock. It drops the group entry and runs
        /// CloseCommand, passing the panel as the target of a RoutedCommand.
        /// </summary>
        private void OnFloatingWindowClosed(object? sender, EventArgs? e)
        {
            UndockedWindowGroups.Remove(GroupKey);

            if (CloseCommand == null)
            {
                return;
            }

            if (CloseCommand is RoutedCommand routedCommand)
            {
                routedCommand.Execute(CloseCommandParameter, this);
            }
            else
            {
                CloseCommand.Execute(CloseCommandParameter);
            }
        }

        public ICommand CloseCommand
        {
            get => (ICommand)GetValue(CloseCommandProperty);
            set => SetValue(CloseCommandProperty, value);
        }

        public object CloseCommandParameter
        {
            get => GetValue(CloseCommandParameterProperty);
            set => SetValue(CloseCommandParameterProperty, value);
        }

        public bool CanResizeUndocked
        {
            get => (bool)GetValue(CanResizeUndockedProperty);
            set => SetValue(CanResizeUndockedProperty, value);
        }

        public double UndockedMinHeight
        {
            get => (double)GetValue(UndockedMinHeightProperty);
            set => SetValue(UndockedMinHeightProperty, value);
        }

        public double UndockedMinWidth
        {
            get => (double)GetValue(UndockedMinWidthProperty);
            set => SetValue(UndockedMinWidthProperty, value);
        }

        public Point? UndockPosition
        {
            get => (Point?)GetValue(UndockPositionProperty);
            set => SetValue(UndockPositionProperty, value);
        }

        public bool IsUndocked
        {
            get => (bool)GetValue(IsUndockedProperty);
            set => SetValue(IsUndockedProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public object GroupKey
        {
            get => GetValue(GroupKeyProperty);
            set => SetValue(GroupKeyProperty, value);
        }
        #endregion
    }

    /// <summary>
    /// Floating host window. Its content is a Grid that receives the panel's children, and
    /// ContentOwner is the panel that currently owns them.
    /// </summary>
    public class UndockedWindow : VisionWindow
    {
        private readonly Grid contentContainer;

        /// <summary>
        /// Internal, so only this assembly creates these windows. The window has no maximize or
        /// minimize button and no taskbar entry.
        /// </summary>
        internal UndockedWindow()
        {
            ShowMaximizeButton = false;
            ShowMinimizeButton = false;
            ShowInTaskbar = false;
            contentContainer = new Grid();
            Content = contentContainer;
        }

        public UndockablePanel? ContentOwner { get; set; }

        /// <summary>
        /// Replaces all current content with the given elements, in order.
        /// </summary>
        public void SetContent(List<UIElement> content)
        {
            contentContainer.Children.Clear();

            foreach (UIElement element in content)
            {
                contentContainer.Children.Add(element);
            }
        }

        public void ClearContent()
        {
            contentContainer.Children.Clear();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Clears the grid after the base closing logic, releasing the children so they can be
            // re-parented.
            contentContainer.Children.Clear();
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);

            // Pushes every move back to the owner's UndockPosition, which then reaches two-way
            // bindings and UndockPositionChanged.
            ContentOwner.UndockPosition = new Point(Left, Top);
        }

        private void CloseWindow(object? sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new UndockedWindowAutomationPeer(this);
        }
    }
}
