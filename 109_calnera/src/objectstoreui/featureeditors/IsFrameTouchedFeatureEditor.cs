/*
 * A single shared editor and viewer for frame-touched descriptors. Creation collects the
 * registered descriptors of that type so the dialog can reject duplicates, then shows the dialog.
 * On OK it builds the feature through the request's own factory from the parameter's JSON form.
 * Viewing opens a read-only dialog, but only when the descriptor has the matching type.
 */
using calnera.objectstore.features;
using calnera.objectstore.featureprovider;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objectstoreui.featureeditors
{
    class IsFrameTouchedFeatureEditor : IFeatureEditor, IFeatureViewer
    {
        public static readonly IsFrameTouchedFeatureEditor Instance
            = new IsFrameTouchedFeatureEditor();

        private IsFrameTouchedFeatureEditor()
        { }

        bool IFeatureEditor.CanCreate(IFeatureDescriptorFactory<IFeature> factory)
        {
            // A type test, so subclasses of the factory also qualify.
            return factory is IsFrameTouchedFeatureDescriptorFactory; 
        }

        void IFeatureEditor.CreateFeature(CreateFeatureRequest request)
        {
            // The query stays lazy here; SetExistingFeatures materializes it at the moment of the
            // call.
            var existingFeatures = FeatureRegistry.Instance.Features.OfType<IsFrameTouchedFeatureDescriptor>();

            IsFrameTouchedFeatureDialog dialog =
                new IsFrameTouchedFeatureDialog(request.Factory);
            dialog.SetExistingFeatures(existingFeatures);

            DialogResult result = dialog.ShowDialog(request.Owner);
            // Any result other than OK leaves request.Feature and SelectedValues untouched.
            if (result != DialogResult.OK)
                return;

            var parameter = new IsFrameTouchedFeatureParameter()
            {
                FrameTag = dialog.FrameTag,
                PerformPlanewise = dialog.PerformPlanewise
            };

            // The feature is produced by round-tripping the parameter through JSON, not by
            // constructing a descriptor directly.
            request.Feature = request.Factory.CreateFromJson(
                null, null, parameter.ToJSON(), "3.1");
            // The selected values come from the columns part that the dialog added for this
            // factory.
            request.SelectedValues = dialog.GetValueAsFeatureItems(request.Feature);
        }

        bool IFeatureViewer.CanView(IFeatureDescriptorFactory<IFeature> factory)
        {
            var res = factory as IsFrameTouchedFeatureDescriptorFactory != null;
            return res;
        }

        void IFeatureViewer.ViewFeature(IWin32Window owner, IFeatureDescriptorFactory<IFeature> factory, ICustomFeatureDescriptor<IFeature> featureDescriptor)
        {
            IsFrameTouchedFeatureDescriptor fd = featureDescriptor as IsFrameTouchedFeatureDescriptor;

            // Descriptors of another type are ignored without any message.
            if (fd == null)
                return;
        
            var dialog = new ViewIsFrameTouchedFeatureDialog(featureDescriptor.Name, fd.FrameTag, fd.PerformPlanewise);

            dialog.ShowDialog(owner);
        }
    }
}
