using System.Windows.Controls;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Interaction logic for UnitPropertyControl.xaml
    /// </summary>
    public partial class UnitPropertyControl : UserControl
    {
        /// <summary>
        /// Only loads the markup for the unit value editor.
        /// </summary>
        public UnitPropertyControl()
        {
            InitializeComponent();
        }
    }
}
