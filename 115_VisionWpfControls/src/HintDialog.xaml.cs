/*
 * Dialog window that opens centered on its owner, stays out of the taskbar, and closes when the
 * optional PART_CloseBtn in its template is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls;

public class HintDialog : Window
{

    static HintDialog()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(HintDialog), new FrameworkPropertyMetadata(typeof(HintDialog)));
    }

    public HintDialog()
    {
        // CenterOwner takes effect only when Owner is set before the window is shown.
        this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        this.ShowInTaskbar = false;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (this.GetTemplateChild("PART_CloseBtn") is Button closeButton)
        {
            closeButton.Click += (s, e) => this.Close();
        }
    }
}
