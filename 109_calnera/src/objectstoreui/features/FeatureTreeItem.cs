/*
 * Holds one selectable entry of the feature tree: either a whole single-valued feature or one
 * value of a multi-valued feature. Besides the descriptor and value index, it carries the text
 * shown, the grouping key the tree assigns, and a checked flag. It also answers the tree's
 * text-filter and category-exclusion queries.
 */
using calnera.objectstore.features;
using System.Linq;

namespace calnera.objectstoreui.features
{
    public class FeatureTreeItem
    {
        /// <summary>
        /// Used for a feature with one value: the displayed text is the feature name and the value
        /// index is fixed at 0.
        /// </summary>
        public FeatureTreeItem(IFeatureDescriptor<IFeature> descriptor, string featureName)
        {
            this.ItemText = featureName;
            this.FeatureDescriptor = descriptor;
            this.FeatureValueIndex = 0;
            this.FeatureName = featureName;
        }

        public FeatureTreeItem(IFeatureDescriptor<IFeature> descriptor,
                               string featureName,
                               int valueIndex,
                               string valueName)
        {
            this.ItemText = valueName;
            this.FeatureDescriptor = descriptor;
            this.FeatureValueIndex = valueIndex;
            this.FeatureName = featureName;
        }

        public IFeatureDescriptor<IFeature> FeatureDescriptor
        {
            get; private set;
        }

        public int FeatureValueIndex
        {
            get; private set;
        }

        public string Grouping
        {
            get; set;
        }

        public string FeatureName
        {
            get; private set;
        }

        public string ItemText
        {
            get; private set;
        }

        public string FeatureId
        {
            get
            {
                return this.FeatureDescriptor.Id;
            }
        }

        public bool IsChecked
        {
            get; set;
        }

        /// <summary>
        /// Expects the filter to be lowercased already, as FilterItems passes it. Grouping must be
        /// set before this is called, since it is lowercased first.
        /// </summary>
        public bool Match(string filter)
        {
            if (this.Grouping.ToLower().Contains(filter))
            {
                return true;
            }

            if (this.FeatureName.ToLower().Contains(filter))
            {
                return true;
            }

            if (this.ItemText.ToLower().Contains(filter))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when the descriptor's Categories is not a string array, null included, or
        /// when no list is given. Otherwise it returns true if any requested category is among the
        /// feature's own.
        /// </summary>
        public bool HasAnyCategory(string[] categories)
        {
            if (this.FeatureDescriptor.Categories is not string[] myCategories || categories == null)
            {
                return false;
            }

            return categories.Any((c) => myCategories.Contains(c));
        }
    }
}
