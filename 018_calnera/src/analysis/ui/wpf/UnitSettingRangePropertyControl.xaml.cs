/*
 * Code-behind for a user control; its constructor does nothing beyond loading the content declared
 * in XAML.
 */
using System.Windows.Controls;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Interaction logic for UnitSettingRangePropertyControl.xaml
    /// </summary>
    public partial class UnitSettingRangePropertyControl : UserControl
    {
        public UnitSettingRangePropertyControl()
        {
            InitializeComponent();
        }
    }
}
