using System.Windows;
using System.Windows.Controls;

namespace metadataviewer.controls
{
    /// <summary>
    /// Interaction logic for CategoryView.xaml
    /// </summary>
    public partial class CategoryView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML.
        /// </summary>
        public CategoryView()
        {
            InitializeComponent();
        }
    }
}
