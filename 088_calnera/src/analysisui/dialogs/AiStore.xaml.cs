/*
 * Code-behind for a WPF window that hosts the AI model store and hands all loading and state
 * changes to the controller found on its data context. It keeps a static reference to the open
 * window, loads models once when loaded, and re-syncs with the controller each time it is
 * activated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using BrowserControls;

namespace calnera.analysisui.dialogs
{
    public partial class AiStore : Vision.Wpf.Controls.VisionWindow
    {
        /// <summary>
        /// Set by the constructor and cleared in OnClosed, so it is non-null only between
        /// construction of the most recent window and a close.
        /// </summary>
        public static AiStore? Instance { get; private set; }

        public AiStore()
        {
            this.InitializeComponent();
            this.Loaded += this.AiStore_Loaded;
            this.Activated += this.AiStore_Activated;
            Instance = this;
        }

        /// <summary>
        /// On every activation, a visible warning triggers a restart or full reload, so coming back
        /// to the window retries after the user fixed something elsewhere; otherwise only the login
        /// display is refreshed.
        /// </summary>
        private void AiStore_Activated(object? sender, EventArgs e)
        {
            if (this.DataContext is AiStoreModel model)
            {
                if (model.ShowWarning)
                {
                    model.Controller.RestartIfNotInitialized();
                }
                else
                {
                    model.Controller.CheckLoginStatus();
                }
            }
        }

        private async void AiStore_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is AiStoreModel model)
            {
                await model.Controller.Initialize();
            }
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Instance = null;
        }

        private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ContextHelpProvider.ShowHelp(1015);
        }

        /// <summary>
        /// Builds a new popup and view model each time and gives the view model a Close callback
        /// that closes the hosting popup; nothing opens if no authentication service is registered.
        /// </summary>
        private void OpenLoginLogoutPopup(object sender, RoutedEventArgs e)
        {
            if (calnera.visioncore.VisionApplication.Current.GetApplicationService<calnera.browser.cloud.IAuthenticationSupport>() is { } authenticationSupport)
            {
                var vm = new AITrainings.LogInOutPopupViewModel(authenticationSupport);
                var popup = new AITrainings.LogInOutPopup { DataContext = vm };
                m_loginLogoutPopup.Child = popup;
                vm.Close = () => m_loginLogoutPopup.IsOpen = false;
                m_loginLogoutPopup.IsOpen = true;
            }
        }

    }
}
