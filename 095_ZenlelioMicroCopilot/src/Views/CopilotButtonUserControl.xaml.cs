/*
 * Code-behind for the control that CopilotAdorner hosts; it only loads the XAML, and its view
 * model arrives from the adorner as DataContext.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Zenlelio.Micro.Copilot.ViewModels;

namespace Zenlelio.Micro.Copilot.Views
{
    public partial class CopilotButtonUserControl : UserControl
    {
        public CopilotButtonUserControl()
        {
            InitializeComponent();
        }
    }
}
