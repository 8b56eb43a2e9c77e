using System.Windows.Controls;

namespace WellPlateEditor.dialog
{
    /// <summary>
    /// Interaction logic for WellEntryEditor.xaml
    /// </summary>
    public partial class WellEntryEditor : UserControl
    {
        /// <summary>
        /// Builds the visual tree from the XAML, so named controls such as btnReset are null before
        /// this call.
        /// </summary>
        public WellEntryEditor()
        {
            InitializeComponent();
        }
    }
}
