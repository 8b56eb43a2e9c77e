/*
 * Options that FeatureTreeViewBase.Initialize uses to choose which features and values to list. A
 * list left null applies no restriction. ExportFeatures admits export-only features.
 */
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.objectstore.features;

namespace calnera.objectstoreui.features
{
    public class FeatureTreeViewFilter
    {
        /// <summary>
        /// A null image clears the scope, so no scope check is made.
        /// </summary>
        public void SetScope(IImage5D? image)
        {
            if (image == null)
            {
                this.ScopeDescription = null;
            }
            else
            {
                this.ScopeDescription = image.ToScopeDescription();
            }
        }

        public bool ExportFeatures;
        public ValueDataType[] ValueTypes;
        public int[] ObjectTypes;
        public string[] IncludeGroups;
        public string[] ExcludeGroups;
        public ScopeDescription ScopeDescription;
    }
}
