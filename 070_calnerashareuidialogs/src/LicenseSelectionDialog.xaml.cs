/*
 * Hosts the WPF license selection dialog. SetModel installs a callback on the model that ends the
 * dialog with DialogResult true once a license is chosen. F1 opens context help for the help id
 * given to the constructor. A window hook marks WM_HELP as handled.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using BrowserControls;
using Vision.Wpf.Controls;

namespace calnera.shareui.dialogs
{
    /// <summary>
    /// Interaction logic for LicenseSelectionDialog.xaml
    /// </summary>
    public partial class LicenseSelectionDialog : Window
    {
        private readonly int m_helpId;
        public LicenseSelectionDialog(int helpId)
        {
            m_helpId = helpId;
            InitializeComponent();
            Loaded += (sender, e) =>
            {
                // Moves keyboard focus to the first focusable element once the window has loaded.
                MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            };
        }

        public void SetModel(LicenseSelectionModel model)
        {
            model.LicenseSelectedAction = () =>
            {
                // ShowLicenseSelectionDialog returns this true, although SelectLicense checks the
                // license id instead.
                DialogResult = true;
                Close();
            };
            DataContext = model;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if(e.Key == Key.F1)
            {
                // Marked handled before the base call so F1 is not processed further up.
                e.Handled = true;
                ContextHelpProvider.ShowHelp(m_helpId);
            }

            base.OnKeyDown(e);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (PresentationSource.FromVisual(this) is HwndSource source)
            {
                source.AddHook(WndProc);
            }
        }

        static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 0x0053 /* WM_HELP */)
            {
                // The message is consumed so F1 help is only served by OnKeyDown.
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
