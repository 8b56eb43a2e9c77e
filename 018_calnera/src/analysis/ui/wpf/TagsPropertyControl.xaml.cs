using System.Windows.Controls;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Interaction logic for TagsPropertyControl.xaml
    /// </summary>
    public partial class TagsPropertyControl : UserControl
    {
        /// <summary>
        /// Builds the empty root grid from the markup for the tag editor.
        /// </summary>
        public TagsPropertyControl()
        {
            InitializeComponent();
        }
    }
}
