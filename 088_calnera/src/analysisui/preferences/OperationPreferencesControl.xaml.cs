/*
 * Hosts the WPF user control laid out in its XAML, and the constructor only loads that markup
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace calnera.analysisui.preferences
{
    /// <summary>
    /// Interaction logic for OperationPreferencesControl.xaml
    /// </summary>
    public partial class OperationPreferencesControl : UserControl {
        public OperationPreferencesControl() {
            InitializeComponent();
        }
    }
}
