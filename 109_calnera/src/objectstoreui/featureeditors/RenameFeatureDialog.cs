using System.ComponentModel;
using calnera.objectstore.features;

namespace calnera.objectstoreui.featureeditors
{
    /// <summary>
    /// The "Rename Feature" dialog (RenameDialog) for one custom feature: the caller sets the feature
    /// and its name, and reads FeatureName back after OK.
    /// </summary>
    [DesignerCategory("Generic")]
    class RenameFeatureDialog : RenameDialog
    {
        public ICustomFeatureDescriptor<IFeature> Feature { get; set; }
    }
}
