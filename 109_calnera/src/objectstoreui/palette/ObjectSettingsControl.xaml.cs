/*
 * Code-behind for the object settings palette control; its constructor only loads the XAML-defined
 * content.
 */
using Vision.Wpf.Controls;
using System.Windows.Controls;

namespace calnera.objectstoreui.palette
{
    /// <summary>
    /// Interaction logic for ObjectSettingsControl.xaml
    /// </summary>
    public partial class ObjectSettingsControl : UserControl
    {
        public ObjectSettingsControl()
        {
            InitializeComponent();
        }
    }
}
