/*
 * Code-behind for a user control whose only member is a constructor that loads its XAML-defined
 * content, with no added state.
 */
namespace calnera.browser.MachineLearningPalette.usercontrols {
    using System.Windows.Controls;
    using calnera.core.Model.AnnotationsManager;
    using calnera.browser.MachineLearningPalette.viewmodels;

    /// <summary>
    /// Interaction logic for ObjectItem.xaml
    /// </summary>
    public partial class ObjectItem : UserControl {

        public ObjectItem() {
            this.InitializeComponent();
        }
    }
}
