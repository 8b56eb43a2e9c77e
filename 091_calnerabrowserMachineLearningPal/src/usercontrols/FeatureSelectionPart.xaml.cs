/*
 * Code-behind for a user control whose only member is a constructor that loads its XAML-defined
 * content.
 */
namespace calnera.browser.MachineLearningPalette.usercontrols {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for FeatureSelectionPart.xaml
    /// </summary>
    public partial class FeatureSelectionPart : UserControl {
        public FeatureSelectionPart() {
            this.InitializeComponent();
        }
    }
}
