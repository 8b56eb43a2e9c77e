using System.Windows.Controls;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Interaction logic for StringPropertyControl.xaml
    /// </summary>
    public partial class StringPropertyControl : UserControl
    {
        /// <summary>
        /// Only loads the markup; the string editing content is set up elsewhere.
        /// </summary>
        public StringPropertyControl()
        {
            InitializeComponent();
        }
    }
}
