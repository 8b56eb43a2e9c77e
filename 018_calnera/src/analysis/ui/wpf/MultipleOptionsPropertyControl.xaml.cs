/*
 * Code-behind for a user control; its constructor only loads the content declared in its XAML.
 */
using System.Windows.Controls;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Interaction logic for MultipleOptionsPropertyControl.xaml
    /// </summary>
    public partial class MultipleOptionsPropertyControl : UserControl
    {
        public MultipleOptionsPropertyControl()
        {
            InitializeComponent();
        }
    }
}
