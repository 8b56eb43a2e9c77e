/*
 * Hosts CopilotWindowContent bound to CopilotViewModel as a borderless, resizable window. Closing
 * only hides it, so the same instance can be shown again. Its visibility is mirrored into the view
 * model. The constructor also sets the static options and logger that every WebViewBehavior reads.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Copilot.Resources;
using Zenlelio.Micro.Copilot.ViewModels;

namespace Zenlelio.Micro.Copilot.Views;

public class CopilotWindow : Window
{
    private readonly CopilotViewModel viewModel;

    public CopilotWindow(CopilotViewModel viewModel, ILoggerFactory loggerFactory, CopilotOptions options)
    {
        this.viewModel = viewModel;
        // Set before the content is created so CopilotWindowContent inherits the view model that
        // WebViewBehavior looks for.
        DataContext = viewModel;

        Width = 935;
        Height = 800;
        MinWidth = 250;
        MinHeight = 500;
        ResizeMode = ResizeMode.CanResize;
        // No system title bar or border is drawn.
        WindowStyle = WindowStyle.None;

        AutomationProperties.SetAutomationId(this, "CopilotWindow_Window");
        // Builds the first content. Later calls replace the whole content with a fresh instance,
        // dropping the previous one.
        ApplyLocalization();

        Closing += MinimizeOnClose;
        IsVisibleChanged += CopilotWindow_IsVisibleChanged;

        WebViewBehavior.CopilotOptions = options;
        WebViewBehavior.Logger = loggerFactory.CreateLogger<WebViewBehavior>();
    }

    /// <summary>
    /// Force refresh the title and content to force localization
    /// </summary>
    public void ApplyLocalization()
    {
        Title = ResourceStrings.CopilotWindow_Title;
        Content = new CopilotWindowContent
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
    }

    private void MinimizeOnClose(object? sender, CancelEventArgs e)
    {
        if (sender != this)
        {
            return;
        }

        // Cancelling the close and hiding keeps the window and its content alive for reuse.
        e.Cancel = true;
        Hide();
    }

    /// <summary>
    /// Fires for Hide as well, so the view model sees closes too.
    /// </summary>
    private void CopilotWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) => viewModel.IsCopilotWindowVisible = IsVisible;
}
