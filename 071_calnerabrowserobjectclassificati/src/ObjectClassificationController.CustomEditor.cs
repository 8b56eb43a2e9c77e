using System.Linq;
using calnera.browser.ui;
using calnera.objectstore.features;
using calnera.objectstoreui.features;

namespace calnera.browser.objectclassification
{
    public partial class ObjectClassificationController
    {
        /// <summary>
        /// The custom bundle's editor: the features of its feature set are the ones picked in the
        /// feature selection dialog, which starts with the set's current features.
        /// </summary>
        private void OpenCustomEditor()
        {
            using (var dialog = new MultiFeatureSelectionDialog())
            {
                var filter = new FeatureTreeViewFilter();
                filter.SetScope(((StackViewModelEventHandler)viewerContext).getStackViewModel().getScope());
                dialog.FeatureTreeView.Initialize(filter);
                dialog.FeatureTreeView.AddSelection(model.CurrentBundle.Features.Select(f => new FeatureValueReference(f.FeatureDescriptor.Id, f.ValueIndex)));
                if (BrowserUI.WindowManager.showDialog(dialog) == System.Windows.Forms.DialogResult.OK)
                {
                    model.UpdateCustomFeatureSet(dialog.FeatureTreeView.GetSelection());
                    SaveTraining("Feature set changed");
                }
            }
        }
    }
}
