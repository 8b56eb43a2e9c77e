/*
 * Code-behind for a user control whose constructor only builds the XAML-defined content; no other
 * member, field or state is defined here.
 */
namespace calnera.browser.MachineLearningPalette.usercontrols {
    using System.Windows.Controls;
    using calnera.core.MachineLearning;
    using calnera.core.Model.AnnotationsManager;
    using calnera.browser.MachineLearningPalette.viewmodels;


    /// <summary>
    /// Interaction logic for ClassItem.xaml
    /// </summary>
    public partial class ClassItem : UserControl  {

        public ClassItem() {
            this.InitializeComponent();
        }       
    }
}
