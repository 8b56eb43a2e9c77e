/*
 * Code-behind for a WPF settings user control. The using alias makes UserControl mean the WPF
 * type, and construction only loads its XAML.
 */
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;

namespace calnera.browser.galratra
{
    /// <summary>
    /// Interaction logic for GalraTraSettingsControl.xaml
    /// </summary>
    public partial class GalraTraSettingsControl : UserControl
    {
        public GalraTraSettingsControl()
        {
            this.InitializeComponent();
        }
    }
}
