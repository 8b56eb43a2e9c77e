/*
 * Code-behind for the training section control, declared as SaveTrainingPart; its constructor only
 * loads the XAML-defined content.
 */
namespace calnera.browser.MachineLearningPalette.usercontrols {
    using System.Windows;
    using System.Windows.Controls;
    using calnera.browser.MachineLearningPalette.viewmodels;

    /// <summary>
    /// Interaction logic for TrainPart.xaml
    /// </summary>
    public partial class SaveTrainingPart : UserControl {
        public SaveTrainingPart() {
            this.InitializeComponent();
        }
    }
}
