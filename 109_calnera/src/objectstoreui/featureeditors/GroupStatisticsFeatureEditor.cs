/*
 * Creates and views features whose factory id is "calnera.objectstore.features.groupstatistics".
 * The Property constants are keys a caller can put into CreateFeatureRequest.Properties to preset
 * the dialog. CreateFeature fills the tag list from the object store, applies each preset that is
 * present and valid, and shows GroupStatisticsFeatureDialog. On OK it builds a
 * GroupStatisticsFeatureParameter from the dialog, serializes it to JSON and has request.Factory
 * create the descriptor under a new Guid id. ViewFeature parses the stored parameter back for the
 * read-only dialog.
 */
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.features.impl;
using System;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objectstoreui.featureeditors
{
    class GroupStatisticsFeatureEditor : IFeatureEditor, IFeatureViewer
    {
        /// <summary>
        /// The name for the feature (string)
        /// </summary>
        internal const string PropertyName = "name";

        /// <summary>
        /// FeatureValueReference of feature edited (producer of statistics)
        /// </summary>
        internal const string PropertyFeature = "feature";

        /// <summary>
        /// ObjectType of objects that stats are taken from. if null, all object types are used (nullable int)
        /// </summary>
        internal const string PropertyObjectType = "objectType";

        /// <summary>
        /// True if the subgroups are taken into account (bool)
        /// </summary>
        internal const string PropertySubgroups = "subgroups";

        /// <summary>
        /// The tag to filter objects (string) null = all objects
        /// </summary>
        internal const string PropertyTag = "tag";

        /// <summary>
        /// Shared instance; the constructor is private.
        /// </summary>
        public static readonly GroupStatisticsFeatureEditor Instance = new GroupStatisticsFeatureEditor();

        GroupStatisticsFeatureEditor() { }

        bool IFeatureEditor.CanCreate(IFeatureDescriptorFactory<IFeature> factory)
        {
            return factory.FactoryID == "calnera.objectstore.features.groupstatistics";
        }

        void IFeatureEditor.CreateFeature(CreateFeatureRequest request)
        {
            var dialog = new GroupStatisticsFeatureDialog(request.Factory);
            // The factory name is only the default; a non-empty name preset replaces it below.
            dialog.FeatureName = request.Factory.Name;

            var tags = request.GetExistingTags();
            dialog.SetTags(tags);

            // GetProperty yields null for a missing key or a value of another type, so such a
            // preset is ignored.
            var prop_feature = request.GetProperty<FeatureValueReference>(PropertyFeature);
            if (prop_feature != null)
                dialog.SetFeature(prop_feature);
            var prop_name = request.GetProperty<string>(PropertyName);
            if (!string.IsNullOrEmpty(prop_name))
                dialog.FeatureName = prop_name;
            // Unlike the other presets, this is assigned without a presence check.
            dialog.ObjectType = request.GetNullableProperty<int>(PropertyObjectType);
            var prop_subgroups = request.GetNullableProperty<bool>(PropertySubgroups);
            if (prop_subgroups.HasValue)
                dialog.Subgroups = prop_subgroups.Value;
            var prop_tag = request.GetProperty<string>(PropertyTag);
            if (!string.IsNullOrEmpty(prop_tag))
                dialog.TagName = prop_tag;

            if (dialog.ShowDialog(request.Owner) == DialogResult.OK)
            {
                string name = dialog.FeatureName;

                // FeatureItem is dereferenced, so a feature must be selected when the dialog
                // returns OK.
                var featureItem = dialog.FeatureItem;
                var guiParam = new GroupStatisticsFeatureParameter()
                {
                    FeatureId = featureItem.Feature.Id,
                    Value = featureItem.ValueIndex,
                };
                guiParam.Subgroups = dialog.Subgroups;
                guiParam.ObjectType = dialog.ObjectType;
                string tagName = dialog.TagName;
                // A blank or whitespace-only tag name is not stored, so no tag filter is set.
                if (!String.IsNullOrWhiteSpace(tagName))
                    guiParam.Tag = tagName;

                // Each created feature gets a fresh Guid id, along with the name from the dialog.
                request.Feature = request.Factory.CreateFromJson(Guid.NewGuid().ToString(), name, guiParam.ToJSON(), "3.1");
                request.SelectedValues = dialog.GetValueAsFeatureItems(request.Feature);
            }
        }


        bool IFeatureViewer.CanView(IFeatureDescriptorFactory<IFeature> factory)
        {
            return factory.FactoryID == "calnera.objectstore.features.groupstatistics";
        }

        void IFeatureViewer.ViewFeature(IWin32Window owner, IFeatureDescriptorFactory<IFeature> factory, ICustomFeatureDescriptor<IFeature> featureDescriptor)
        {
            // Rebuilds the parameter by serializing the descriptor's parameter and parsing it
            // back.
            var param = GroupStatisticsFeatureParameter.FromJSON(featureDescriptor.SerializeParameter(), "3.1");
            ViewGroupStatisticsFeatureDialog dlg = new ViewGroupStatisticsFeatureDialog(featureDescriptor.Name, param);
            dlg.ShowDialog(owner);
        }
    }
}
