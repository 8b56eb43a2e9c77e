using System.Windows.Controls;

namespace calnera.eveviewer.viewer.settings
{
    /// <summary>
    /// Interaction logic for EveViewerSettings.xaml
    /// </summary>
    public partial class EveViewerSettings : UserControl
    {
        /// <summary>
        /// Settings view; its data context is set by EveViewer.
        /// </summary>
        public EveViewerSettings()
        {
            InitializeComponent();
        }
    }
}
