/*
 * Code-behind for a WPF user control; the constructor only loads the visual tree and bindings that
 * the paired XAML declares.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Interaction logic for IntegerPropertyControl.xaml
    /// </summary>
    public partial class IntegerPropertyControl : System.Windows.Controls.UserControl
    {
        public IntegerPropertyControl()
        {
            InitializeComponent();
        }
    }
}
