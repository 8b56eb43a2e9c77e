using System.Windows.Controls;

namespace calnera.browser.galratra
{
    /// <summary>
    /// Interaction logic for GalraTraSettingsControl.xaml
    /// </summary>
    public partial class GalraTraSettingsControl : UserControl
    {
        /// <summary>
        /// Holds only the XAML-defined settings layout; it has no code-behind logic.
        /// </summary>
        public GalraTraSettingsControl()
        {
            this.InitializeComponent();
        }
    }
}
