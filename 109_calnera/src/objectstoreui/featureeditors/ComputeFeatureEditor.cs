/*
 * Creates and views features whose factory id is "calnera.objectstore.features.compute". Creation
 * opens ComputeFeatureDialog, named after the factory, and on OK turns the two selected feature
 * items and the compute type into a ComputeFeatureParameter. The descriptor comes from the
 * registry's typed compute factory and gets a fresh Guid id. Viewing rebuilds the parameter by
 * serializing the descriptor's parameter and parsing it back.
 */
using calnera.objectstore.features;
using calnera.objectstore.features.impl;
using BrowserControls;
using System;
using System.Windows.Forms;

namespace calnera.objectstoreui.featureeditors
{
    class ComputeFeatureEditor : IFeatureEditor, IFeatureViewer
    {
        public static readonly ComputeFeatureEditor Instance = new ComputeFeatureEditor();

        private ComputeFeatureEditor() { }

        #region IFeatureEditor Member

        bool IFeatureEditor.CanCreate(IFeatureDescriptorFactory<IFeature> factory)
        {
            return factory.FactoryID == "calnera.objectstore.features.compute";
        }

        void IFeatureEditor.CreateFeature(CreateFeatureRequest request)
        {
            // The dialog gets the factory so it can add its shown-columns part.
            ComputeFeatureDialog dlg = new ComputeFeatureDialog(request.Factory);
            dlg.FeatureName = request.Factory.Name;

            if(dlg.ShowDialog(request.Owner) == DialogResult.OK)
            {
                var compParam = new ComputeFeatureParameter()
                                {
                                    FeatureA = dlg.ItemA.Feature.Id,
                                    ValueA = dlg.ItemA.ValueIndex,
                                    FeatureB = dlg.ItemB.Feature.Id,
                                    ValueB = dlg.ItemB.ValueIndex,
                                    Type = dlg.ComputeType,
                                };
                // The typed factory from the registry is used instead of request.Factory so that
                // CreateDescriptor can take the parameter object directly rather than JSON.
                var factory = FeatureRegistry.Instance.GetFeatureDescriptorFactory<ComputeFeatureDescriptorFactory>("calnera.objectstore.features.compute");
                // If no compute factory is registered, this throws out of CreateFeature after the
                // dialog has closed.
                if(factory == null)
                    throw new ArgumentNullException("factory");
                request.Feature = factory.CreateDescriptor(Guid.NewGuid().ToString(), dlg.FeatureName, compParam);
                // Asks the dialog which values of the new feature the user chose to show as
                // columns.
                request.SelectedValues = dlg.GetValueAsFeatureItems(request.Feature);
            }
        }

        #endregion

        #region IFeatureViewer Member

        bool IFeatureViewer.CanView(IFeatureDescriptorFactory<IFeature> factory)
        {
            return factory.FactoryID == "calnera.objectstore.features.compute";
        }

        void IFeatureViewer.ViewFeature(IWin32Window owner, IFeatureDescriptorFactory<IFeature> factory, ICustomFeatureDescriptor<IFeature> featureDescriptor)
        {
            // Round-trips through JSON with the same version string used when group statistics
            // features are created.
            var param = ComputeFeatureParameter.FromJSON(featureDescriptor.SerializeParameter(), "3.1");
            ViewComputeFeatureDialog dlg = new ViewComputeFeatureDialog(featureDescriptor.Name, param);
            dlg.ShowDialog(owner);
        }

        #endregion
    }
}
