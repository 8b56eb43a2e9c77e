/*
 * Shared editor and viewer for 2D symmetry features. CreateFeature gives the dialog every
 * registered symmetry feature for its duplicate check, then on OK serializes the chosen channel
 * and dependencies and asks the factory to build the feature. ViewFeature shows a descriptor's
 * stored values read-only.
 */
using System.Linq;
using System.Windows.Forms;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider;

namespace calnera.objectstoreui.featureeditors
{
   class Symmetry2DFeatureEditor : IFeatureEditor, IFeatureViewer
   {
      public static readonly Symmetry2DFeatureEditor Instance = new Symmetry2DFeatureEditor();

      private Symmetry2DFeatureEditor()
      {

      }

      bool IFeatureEditor.CanCreate(IFeatureDescriptorFactory<IFeature> factory)
      {
         return (factory is Symmetry2DFeatureDescriptorFactory);
      }

      void IFeatureEditor.CreateFeature(CreateFeatureRequest request)
      {
         var existingFeatures = FeatureRegistry.Instance.Features.OfType<Symmetry2DFeatureDescriptor>();

         var dialog = new Symmetry2DFeatureDialog(request.Factory);
         dialog.SetExistingFeatures(existingFeatures);

         if (dialog.ShowDialog(request.Owner) == DialogResult.OK)
         {
            // Shape-only features are stored with channel -1, the same value the dialog used for
            // its duplicate check.
            var channel0 = dialog.FeatureRestrictToShape ? -1 : dialog.FeatureChannel;
            var param = new Symmetry2DFeatureParameter()
            {
               Channel = channel0,
               AngularDependency = dialog.FeatureAngular,
               RadialDependency = dialog.FeatureRadial
            };
            // Identifier and name are passed as null; the dialog's generated name is not read
            // here.
            request.Feature = request.Factory.CreateFromJson(null, null, param.ToJSON(), "3.1");
            request.SelectedValues = dialog.GetValueAsFeatureItems(request.Feature);
         }
      }

      bool IFeatureViewer.CanView(IFeatureDescriptorFactory<IFeature> factory)
      {
         return (factory is Symmetry2DFeatureDescriptorFactory);
      }

      void IFeatureViewer.ViewFeature(IWin32Window owner, IFeatureDescriptorFactory<IFeature> factory, ICustomFeatureDescriptor<IFeature> featureDescriptor)
      {
         // Other descriptor types are ignored. A channel of -1 is passed on to the view dialog,
         // which then hides the channel row.
         if (featureDescriptor is not Symmetry2DFeatureDescriptor descriptor) return;

         var dlg = new ViewSymmetry2DFeatureDialog(featureDescriptor.Name, descriptor.Channel, descriptor.RadialDependency, descriptor.AngularDependency);

         dlg.ShowDialog(owner);
      }
   }
}
