/*
 * Code-behind for a user control; its constructor does nothing beyond loading the content declared
 * in XAML.
 */
using System.Windows.Controls;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Interaction logic for UnitSettingPropertyControl.xaml
    /// </summary>
    public partial class UnitSettingPropertyControl : UserControl
    {
        public UnitSettingPropertyControl()
        {
            InitializeComponent();
        }
    }
}
