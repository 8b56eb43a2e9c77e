/*
 * Hosts the Copilot view in one resizable tool window. The window is created once through the
 * service container and afterwards only hidden and shown again. Both the Closing event and the
 * system close command hide the window instead of closing it, and a handler copies IsVisible into
 * the view model. Only ForceClose, which is passed to the window manager, really closes the window
 * and clears the shared static instance. The constructor also hands the Copilot options and a
 * logger to the static WebViewBehavior.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using BrowserControls;
using Microsoft.Extensions.Logging;
using Vision.Wpf.Controls;
using Zenlelio.Micro.Copilot;
using Zenlelio.Micro.Copilot.ViewModels;
using Zenlelio.Micro.Copilot.Views;

namespace calnera.CopilotIntegration
{
    public class AProCopilotWindow : VisionWindow
    {
        private readonly CopilotViewModel viewModel;

        #region Singleton
        private static AProCopilotWindow? m_instance;

        /// <summary>
        /// Inside the delegate given to BrowserUI.RunUI, the first call resolves the window from
        /// services and opens it as a tool window, with ForceClose as its close callback. Later
        /// calls only show the hidden instance again.
        /// </summary>
        internal static void ShowInstance()
        {
            BrowserUI.RunUI(delegate
            {
                if (m_instance == null)
                {
                    m_instance = Browser.GetApplicationService<AProCopilotWindow>();
                    BrowserUI.WindowManager.OpenToolWindow(m_instance, m_instance.ForceClose);
                }
                else
                {
                    m_instance.Show();
                }
            });
        }

        void OnClosed(object? sender, System.EventArgs e)
        {
            m_instance = null;
        }
        #endregion

        public AProCopilotWindow(CopilotViewModel viewModel, ILoggerFactory loggerFactory, CopilotOptions options)
        {
            this.viewModel = viewModel;

            DataContext = viewModel;
            Width = 935;
            Height = 750;
            MinWidth = 600;
            MinHeight = 500;
            ResizeMode = System.Windows.ResizeMode.CanResize;
            WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
            ShowIcon = false;
            ShowInTaskbar = false;
            Title = "Microscopy Copilot";

            Content = new CopilotWindowContent()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch
            };

            AutomationProperties.SetAutomationId(this, "CopilotWindow_Window");

            Closing += HideOnClose;
            IsVisibleChanged += CopilotWindow_IsVisibleChanged;
            // WebViewBehavior settings are static, so each constructed window overwrites them for
            // every web view that reads them.
            WebViewBehavior.CopilotOptions = options;
            WebViewBehavior.Logger = loggerFactory.CreateLogger<WebViewBehavior>();
        }

        public void ForceClose()
        {
            // HideOnClose must be removed first; otherwise it would cancel the Close call below
            // and only hide the window.
            Closing -= HideOnClose;
            // Clearing the instance makes the next ShowInstance resolve and open a fresh window.
            m_instance = null;
            Close();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The native handle exists only once the source is initialized, so the hook that
            // catches the system close command is added here.
            var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source.AddHook(new HwndSourceHook(WndProc));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 is marked handled before the base call so the base handler sees it as already
                // processed.
                e.Handled = true;
                ContextHelpProvider.ShowHelp(8032);
            }
            base.OnKeyDown(e);
        }

        void HideOnClose(object? sender, CancelEventArgs e)
        {
            // never close the Copilot Window, just hide it
            e.Cancel = true;
            Hide();
        }

        private void CopilotWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Keeps the view model's flag in step with the window, including the hides done by
            // HideOnClose and WndProc.
            viewModel.IsCopilotWindowVisible = IsVisible;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 0x0112 /*WM_SYSCOMMAND*/)
            {
                // The low four bits of wParam are masked off before the comparison. For example,
                // 0xF061 & 0xFFF0 gives 0xF060, which is 61472.
                if ((wParam.ToInt32() & 0xFFF0) == 61472 /*SC_CLOSE*/)
                {
                    // Setting handled stops default processing of the close command; the window is
                    // hidden, and the returned zero is the message result.
                    handled = true;
                    Hide();
                }
            }
            return IntPtr.Zero;
        }

    }
}
