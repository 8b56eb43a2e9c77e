/*
 * WPF user control whose layout comes from its XAML part, loaded by InitializeComponent.
 */
using System.Windows.Controls;

namespace calnera.eveviewer.Palettes;

public partial class ClippingPanelControl : UserControl
{
    public ClippingPanelControl()
    {
        InitializeComponent();
    }
}
