/*
 * Code-behind for the settings user control; its constructor only loads the XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace calnera.eveviewer.Palettes
{
    public partial class EveSettingsControl : UserControl
    {
        public EveSettingsControl()
        {
            InitializeComponent();
        }
    }
}
