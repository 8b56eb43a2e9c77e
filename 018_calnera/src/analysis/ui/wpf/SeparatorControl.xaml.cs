using System.Windows.Controls;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Interaction logic for SeparatorControl.xaml
    /// </summary>
    public partial class SeparatorControl : UserControl
    {
        /// <summary>
        /// Only loads the markup; the control has no state of its own.
        /// </summary>
        public SeparatorControl()
        {
            InitializeComponent();
        }
    }
}
