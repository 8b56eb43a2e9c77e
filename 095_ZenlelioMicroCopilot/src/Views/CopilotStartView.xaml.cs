/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Copilot.Views
{
    public partial class CopilotStartView : UserControl
    {
        public CopilotStartView()
        {
            InitializeComponent();
        }
    }
}
