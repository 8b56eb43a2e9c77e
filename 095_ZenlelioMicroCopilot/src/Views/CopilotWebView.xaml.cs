/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Copilot.Views
{
    public partial class CopilotWebView : UserControl
    {
        public CopilotWebView()
        {
            this.InitializeComponent();
        }
    }
}
