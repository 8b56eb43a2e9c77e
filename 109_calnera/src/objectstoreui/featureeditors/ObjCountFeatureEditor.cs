/*
 * Creates and shows object count features for the object count factory through a single shared
 * instance. CreateFeature fills ObjCountFeatureDialog from the request's tags and preset
 * properties, and on OK serializes an ObjCountFeatureParameter to JSON and asks the factory to
 * build the feature. ViewFeature reads the parameter back from the descriptor's JSON and shows it
 * read-only.
 */
using calnera.objectstore.features;
using calnera.objectstore.features.impl;
using System.Windows.Forms;

namespace calnera.objectstoreui.featureeditors
{
    class ObjCountFeatureEditor : IFeatureEditor, IFeatureViewer
    {
        /// <summary>
        /// Keys of the preset properties read from the request before the dialog opens.
        /// </summary>
        internal const string PropertyName = "name";
        internal const string PropertyObjectType = "objectType";
        internal const string PropertySubgroups = "subgroups";
        internal const string PropertyTag = "tag";

        public static readonly ObjCountFeatureEditor Instance = new ObjCountFeatureEditor();

        private ObjCountFeatureEditor()
        {
        }

        bool IFeatureEditor.CanCreate(IFeatureDescriptorFactory<IFeature> factory)
        {
            return factory is ObjCountFeatureDescriptorFactory;
        }

        void IFeatureEditor.CreateFeature(CreateFeatureRequest request)
        {
            var dialog = new ObjCountFeatureDialog(request.Factory);
            // The factory name is the default, replaced below only by a non-empty preset name.
            dialog.FeatureName = request.Factory.Name;
            var tags = request.GetExistingTags();
            dialog.SetTags(tags);

            var name = request.GetProperty<string>(PropertyName);
            if (!string.IsNullOrEmpty(name))
            {
                dialog.FeatureName = name;
            }

            // Assigned even when absent: a null preset selects the "All" entry of the object type
            // list.
            dialog.ObjectType = request.GetNullableProperty<int>(PropertyObjectType);

            var subgroups = request.GetNullableProperty<bool>(PropertySubgroups);
            if (subgroups != null)
            {
                dialog.Subgroups = subgroups.Value;
            }

            var tag = request.GetProperty<string>(PropertyTag);
            if (!string.IsNullOrEmpty(tag))
            {
                dialog.TagName = tag;
            }

            if (dialog.ShowDialog(request.Owner) == DialogResult.OK)
            {
                var featureName = dialog.FeatureName;

                var parameter = new ObjCountFeatureParameter();
                parameter.ObjectType = dialog.ObjectType;
                parameter.Subgroups = dialog.Subgroups;
                var tagName = dialog.TagName;
                // A blank or whitespace tag leaves parameter.Tag unset rather than storing an
                // empty string.
                if (!string.IsNullOrWhiteSpace(tagName))
                {
                    parameter.Tag = tagName;
                }

                // Each created feature gets a fresh GUID string as identifier, together with the
                // dialog's name and a fixed version string.
                request.Feature = request.Factory.CreateFromJson(System.Guid.NewGuid().ToString(), featureName, parameter.ToJSON(), "3.1");
                request.SelectedValues = dialog.GetValueAsFeatureItems(request.Feature);
            }
        }

        bool IFeatureViewer.CanView(IFeatureDescriptorFactory<IFeature> factory)
        {
            return factory is ObjCountFeatureDescriptorFactory;
        }

        void IFeatureViewer.ViewFeature(IWin32Window owner, calnera.objectstore.features.IFeatureDescriptorFactory<calnera.objectstore.features.IFeature> factory, ICustomFeatureDescriptor<IFeature> featureDescriptor)
        {
            // The parameter is rebuilt from the descriptor's own serialized JSON, the same form
            // CreateFeature writes.
            var parameter = ObjCountFeatureParameter.FromJSON(featureDescriptor.SerializeParameter());
            var dialog = new ViewObjectCountFeatureDialog(featureDescriptor.Name, parameter);
            dialog.ShowDialog(owner);
        }
    }
}
