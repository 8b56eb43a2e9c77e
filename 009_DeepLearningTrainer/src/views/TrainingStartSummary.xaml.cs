/*
 * Code-behind for the start summary page; it only builds its XAML element tree.
 */
namespace DeepLearningTrainer.views
{
    using System.Windows.Controls;

    public partial class TrainingStartSummary : UserControl
    {
        public TrainingStartSummary()
        {
            this.InitializeComponent();
        }
    }
}
