using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls._controls
{
    /// <summary>
    /// Interaction logic for WhatsNewPage.xaml
    /// </summary>
    public partial class WhatsNewPage : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML. All content comes from the bound view model.
        /// </summary>
        public WhatsNewPage()
        {
            InitializeComponent();
        }
    }
}
