/*
 * Attaches to a WPF WebView2 and gives it a persistent user data folder under the configured temp
 * path. It then starts core initialization. On success it intercepts every web resource request,
 * hands the cookie manager and web view to the view model's services, and runs
 * InitializeDataContextCommand. Resource requests and navigation completions are wrapped and
 * passed to the bound commands. Logger and CopilotOptions are static, set by the window, and
 * shared by all instances.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Xaml.Behaviors;
using Zenlelio.Micro.Copilot.ViewModels;
using Zenlelio.Micro.Copilot.WebView2;

namespace Zenlelio.Micro.Copilot.Views;

/// <summary>
/// This WebView2 Behavior configures a CoreWebView2 and set up handlers to interact with the CopilotViewModel.
/// </summary>
public class WebViewBehavior : Behavior<Microsoft.Web.WebView2.Wpf.WebView2>
{
    /// <summary>
    /// Executed once, with a null parameter, after a successful core initialization.
    /// </summary>
    public static readonly DependencyProperty InitializeDataContextCommandProperty =
        DependencyProperty.Register(nameof(InitializeDataContextCommand),
                                    typeof(ICommand),
                                    typeof(WebViewBehavior),
                                    new PropertyMetadata(null));

    /// <summary>
    /// Receives a WebResourceRequestedEventArgs wrapper for each intercepted request.
    /// </summary>
    public static readonly DependencyProperty WebResourceRequestedCommandProperty =
        DependencyProperty.Register(nameof(WebResourceRequestedCommand),
                                    typeof(ICommand),
                                    typeof(WebViewBehavior),
                                    new PropertyMetadata(null));

    /// <summary>
    /// Receives a NavigationCompletedEventArgs wrapper after each navigation.
    /// </summary>
    public static readonly DependencyProperty NavigationCompletedRequestedCommandProperty =
        DependencyProperty.Register(nameof(NavigationCompletedRequestedCommand),
                                    typeof(ICommand),
                                    typeof(WebViewBehavior),
                                    new PropertyMetadata(null));

    public static ILogger<WebViewBehavior>? Logger { get; set; }

    /// <summary>
    /// Dereferenced with ! in OnAttached, so it must be set before a behavior attaches.
    /// </summary>
    public static CopilotOptions? CopilotOptions { get; set; }

    public ICommand? InitializeDataContextCommand
    {
        get => (ICommand?)GetValue(InitializeDataContextCommandProperty);
        set => SetValue(InitializeDataContextCommandProperty, value);
    }

    public ICommand? WebResourceRequestedCommand
    {
        get => (ICommand?)GetValue(WebResourceRequestedCommandProperty);
        set => SetValue(WebResourceRequestedCommandProperty, value);
    }

    public ICommand? NavigationCompletedRequestedCommand
    {
        get => (ICommand?)GetValue(NavigationCompletedRequestedCommandProperty);
        set => SetValue(NavigationCompletedRequestedCommandProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        // Subscribed before initialization starts so the completion event cannot be missed.
        this.AssociatedObject.CoreWebView2InitializationCompleted += this.OnCoreWebView2InitializationCompleted;
        this.AssociatedObject.NavigationCompleted += this.OnNavigationCompleted;

        // Helper function: https://learn.microsoft.com/en-us/microsoft-edge/webview2/concepts/user-data-folder#multiple-processes-with-the-same-user-data-folder
        string? userDataFolder = Path.Combine(CopilotOptions!.TempPath, "MicroscopyCopilot", "WebView2");
        // Must be set before the core is created for the folder to take effect. Private mode is
        // off, so cookies and storage persist in that folder.
        this.AssociatedObject.CreationProperties = new CoreWebView2CreationProperties
        {
            UserDataFolder = userDataFolder,
            IsInPrivateModeEnabled = false,
        };
        // Not awaited. Failures are logged inside InitializeCoreWebAsync.
        _ = this.InitializeCoreWebAsync();
    }

    protected override void OnDetaching()
    {
        this.AssociatedObject.CoreWebView2InitializationCompleted -=
            this.OnCoreWebView2InitializationCompleted;

        // Cleanup CoreWebView2 events
        if (this.AssociatedObject.CoreWebView2 is not null)
        {
            // Both handlers are removed together here.
            this.AssociatedObject.CoreWebView2.WebResourceRequested -= this.OnWebResourceRequested;
            this.AssociatedObject.NavigationCompleted -= this.OnNavigationCompleted;
        }

        base.OnDetaching();
    }

    private void OnCoreWebView2InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs e)
    {
        // If initialization failed, no interception is set up and InitializeDataContextCommand
        // never runs.
        if (e.IsSuccess)
        {
            // The "*" filter with all contexts makes every request raise WebResourceRequested.
            this.AssociatedObject.CoreWebView2.AddWebResourceRequestedFilter(
                uri: "*",
                CoreWebView2WebResourceContext.All);
            this.AssociatedObject.CoreWebView2.WebResourceRequested += this.OnWebResourceRequested;

            (AssociatedObject.DataContext as CopilotViewModel)?.CookieManager.Initialize(this.AssociatedObject.CoreWebView2.CookieManager);
            (AssociatedObject.DataContext as CopilotViewModel)?.ScriptingService.Initialize(this.AssociatedObject);

            // Runs after the cookie manager and scripting service are initialized. If the
            // DataContext is not a CopilotViewModel, those calls are skipped and the command still
            // runs.
            this.InitializeDataContextCommand?.Execute(default);
        }
    }

    private void OnWebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
        WebResourceRequestedEventArgs wrapperArgs = new(e);
        // With no command bound, the event is ignored.
        this.WebResourceRequestedCommand?.Execute(wrapperArgs);
    }

    private void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs eventArgs)
    {
        NavigationCompletedEventArgs wrapperArgs = new(eventArgs);
        this.NavigationCompletedRequestedCommand?.Execute(wrapperArgs);
    }

    private async Task InitializeCoreWebAsync()
    {
        try
        {
            // Creates the core with the CreationProperties. On success, the completion handler
            // above runs.
            await this.AssociatedObject.EnsureCoreWebView2Async();

            // Any value other than true, including null options, disables accelerator keys,
            // context menus and dev tools.
            if (CopilotOptions?.IsDevelopmentMode != true)
            {
                // Disable browser Keyboard accelerators and built-in context menus
                this.AssociatedObject.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                this.AssociatedObject.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                this.AssociatedObject.CoreWebView2.Settings.AreDevToolsEnabled = false;
            }
        }
        catch (Exception ex)
        {
            // Logger is dereferenced with !, so it must be set for this log call to succeed.
            Logger!.LogError(ex, "Error on initializeCoreWebAsync");
        }
    }
}
