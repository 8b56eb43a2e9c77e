/*
 * Two small holders that name a feature for display: FeatureItem picks one of the feature's values
 * by index, and FeatureMemberItem picks a member by name. Both format as "value or member
 * description, feature name". Both yield an empty string when the feature is missing. An explicit
 * conversion turns an index-based item into a name-based one by matching the value index against
 * each member's index.
 */
using calnera.objectstore.features;
using System.Linq;

namespace calnera.objectstoreui.features
{
    public class FeatureItem
    {
        public IFeatureDescriptor<IFeature> Feature
        {
            get; set;
        }

        public int ValueIndex
        {
            get; set;
        }

        public string FullName
        {
            get
            {
                return this.AsText();
            }
        }

        public string AsText()
        {
            return AsText(this);
        }

        /// <summary>
        /// This static form accepts a null item and returns an empty string instead of
        /// dereferencing it. Example: value name Area and feature name Shape give "Area, Shape".
        /// </summary>
        public static string AsText(FeatureItem item)
        {
            if (item?.Feature != null)
            {
                return string.Format("{0}, {1}",
                                     item.Feature.GetValueName(item.ValueIndex),
                                     item.Feature.Name);
            }
            else
            {
                return string.Empty;
            }
        }
    }

    public class FeatureMemberItem
    {
        public IFeatureDescriptor<IFeature> Feature
        {
            get; set;
        }

        public string MemberName
        {
            get; set;
        }

        public string FullName
        {
            get
            {
                return this.AsText();
            }
        }

        public string AsText()
        {
            return AsText(this);
        }

        public static string AsText(FeatureMemberItem item)
        {
            if (item?.Feature != null)
            {
                // The member is matched by exact name. If no member carries that name, the result
                // is an empty string rather than text with a blank part.
                FeatureMemberInfo? memberInfo = item.Feature.GetFeatureMemberInfos()
                                                            .FirstOrDefault((fmi) => fmi.Name == item.MemberName);
                if (memberInfo == null)
                {
                    return string.Empty;
                }

                return string.Format("{0}, {1}",
                                     memberInfo.Description,
                                     item.Feature.Name);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null for a null item or an item without a feature. When no member's index equals
        /// ValueIndex, the result still carries the feature but has a null MemberName.
        /// </summary>
        public static explicit operator FeatureMemberItem(FeatureItem v)
        {
            if (v?.Feature == null)
            {
                return null;
            }

            return new FeatureMemberItem()
            {
                Feature = v.Feature,
                MemberName = v.Feature.GetFeatureMemberInfos()
                                      .FirstOrDefault((info) => info.Index == v.ValueIndex)
                                      ?.Name
            };
        }
    }
}
