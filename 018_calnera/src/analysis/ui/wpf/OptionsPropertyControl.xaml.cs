/*
 * Code-behind for a user control; its constructor only loads the content declared in XAML.
 */
using System.Windows.Controls;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Interaction logic for OptionsPropertyControl.xaml
    /// </summary>
    public partial class OptionsPropertyControl : UserControl
    {
        public OptionsPropertyControl()
        {
            InitializeComponent();
        }
    }
}
