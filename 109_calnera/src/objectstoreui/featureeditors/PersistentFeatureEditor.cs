/*
 * Shared viewer that opens PersistentFeatureDialog for features whose factory carries the
 * persistent factory ID.
 */
using calnera.objectstore.features;
using System.Windows.Forms;

namespace calnera.objectstoreui.featureeditors
{
    class PersistentFeatureEditor : IFeatureViewer
    {
        public static readonly IFeatureViewer Instance = new PersistentFeatureEditor();

        private PersistentFeatureEditor()
        {
        }

        bool IFeatureViewer.CanView(IFeatureDescriptorFactory<IFeature> factory)
        {
            // Matches the factory by its exact ID string rather than by type.
            return factory.FactoryID == "calnera.objectstore.features.persistent.2";
        }

        void IFeatureViewer.ViewFeature(IWin32Window owner, IFeatureDescriptorFactory<IFeature> factory, ICustomFeatureDescriptor<IFeature> featureDescriptor)
        {
            // Descriptors of any other type are ignored without showing anything.
            if (featureDescriptor is not PersistentFeatureDescriptor descriptor) return;

            var dlg = new PersistentFeatureDialog(descriptor);

            dlg.Text = descriptor.Name;

            dlg.ShowDialog(owner);
        }
    }
}
