using System.Windows.Controls;

namespace calnera.analysisui.wpf
{
    /// <summary>
    /// Interaction logic for PipelineStatusPart.xaml
    /// </summary>
    public partial class PipelineStatusPart : UserControl
    {
        public PipelineStatusPart()
        {
            InitializeComponent();
        }
    }
}
