/*
 * Opens a Hyperlink's NavigateUri with the system's default handler when the link requests
 * navigation, optionally asking the user to confirm first. The handler is added on attach and
 * removed on detach. ConfirmNavigation defaults to false, so links open without a prompt unless it
 * is set.
 */
namespace Zenlelio.PA.App.UI.Controls.Behaviors
{
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Documents;
    using Microsoft.Xaml.Behaviors;
    using NLog;

    [ExcludeFromCodeCoverage]
    public class HyperlinkOpenBehaviour : Behavior<Hyperlink>
    {
        public static readonly DependencyProperty ConfirmNavigationProperty =
            DependencyProperty.Register(
                "ConfirmNavigation",
                typeof(bool),
                typeof(HyperlinkOpenBehaviour),
                new PropertyMetadata(false));

        private static readonly ILogger Log = LogManager.GetLogger("HyperlinkOpenBehaviour");

        public bool ConfirmNavigation
        {
            get
            {
                return (bool)GetValue(ConfirmNavigationProperty);
            }

            set
            {
                SetValue(ConfirmNavigationProperty, value);
            }
        }

        protected override void OnAttached()
        {
            AssociatedObject.RequestNavigate += NavigationRequested;
            base.OnAttached();
        }

        private void NavigationRequested(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // This condition short-circuits. With confirmation off, the message box is never
            // shown; with it on, only a Yes answer opens the link.
            if (!ConfirmNavigation || MessageBox.Show(
                                       $"Navigate to \"{AssociatedObject.NavigateUri.AbsoluteUri}\"?",
                                       "Question",
                                       MessageBoxButton.YesNo,
                                       MessageBoxImage.Question) == MessageBoxResult.Yes)
                OpenUrl();

            // The event is marked handled whether or not the link was opened, so it is not
            // processed further up the element tree even when the user answered No.
            e.Handled = true;
        }

        private void OpenUrl()
        {
            Log.Debug("User requested navigation to {Url}.", AssociatedObject.NavigateUri.AbsoluteUri);

            // UseShellExecute lets the operating system pick the program registered for the URL's
            // scheme; without it, Process.Start would try to run the URL as an executable file.
            Process.Start(new ProcessStartInfo(AssociatedObject.NavigateUri.AbsoluteUri) { UseShellExecute = true });
        }

        protected override void OnDetaching()
        {
            AssociatedObject.RequestNavigate -= NavigationRequested;
            base.OnDetaching();
        }
    }
}
