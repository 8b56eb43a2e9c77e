/*
 * Shared viewer that converts a stored feature descriptor to a DbFeature and shows it in
 * StoredFeatureDialog, titled with the feature name.
 */
using calnera.objectstore.features;
using System.Windows.Forms;

namespace calnera.objectstoreui.featureeditors
{
    class StoredFeatureEditor : IFeatureViewer
    {
        public static readonly IFeatureViewer Instance = new StoredFeatureEditor();

        private StoredFeatureEditor()
        {
        }

        bool IFeatureViewer.CanView(IFeatureDescriptorFactory<IFeature> factory)
        {
            // Matches the factory by its exact ID string.
            return factory.FactoryID == "calnera.objectstore.features.stored";
        }

        void IFeatureViewer.ViewFeature(IWin32Window owner, IFeatureDescriptorFactory<IFeature> factory, ICustomFeatureDescriptor<IFeature> featureDescriptor)
        {
            // Other descriptor types are silently ignored.
            if (featureDescriptor is not StoredFeatureDescriptor descriptor) return;

            var dlg = new StoredFeatureDialog(descriptor.AsDbFeature());

            dlg.Text = descriptor.Name;

            dlg.ShowDialog(owner);
        }
    }
}
