using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Copilot.Views;

/// <summary>
/// Interaction logic for XAML.
/// </summary>
public partial class CopilotWindowContent : UserControl
{
    public CopilotWindowContent()
    {
        // Loads the XAML layout; no other setup happens here.
        this.InitializeComponent();
    }
}
