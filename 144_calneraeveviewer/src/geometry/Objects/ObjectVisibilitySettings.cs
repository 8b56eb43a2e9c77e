using calnera.visionui;
using System.Collections.Generic;
using System.Linq;

namespace calnera.eveviewer.geometry.objects
{
    /// <summary>
    /// Defines the visibility settings for objects based on their tags.
    /// </summary>
    class ObjectVisibilitySettings
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ObjectVisibilitySettings"/> class without any tag settings.
        /// </summary>
        public ObjectVisibilitySettings()
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ObjectVisibilitySettings"/> class for the given view settings.
        /// </summary>
        /// <param name="viewSettings">View-settings as the definition for the tags and the visibility</param>
        public ObjectVisibilitySettings(ObjectViewSettings viewSettings)
        {
            // Primary tags and parent ids default to empty arrays, while the secondary tags stay
            // null when the view has none. Null and empty mean different things.
            PrimaryTags = System.Array.Empty<string>();
            if (viewSettings.Primary?.Tags != null)
            {
                PrimaryTags = new string[viewSettings.Primary.Tags.Length];
                viewSettings.Primary.Tags.CopyTo(PrimaryTags, 0);
            }
            if (viewSettings.Secondary?.Tags != null)
            {
                SecondaryTags = new string[viewSettings.Secondary.Tags.Length];
                viewSettings.Secondary.Tags.CopyTo(SecondaryTags, 0);
            }
            if (viewSettings.Secondary?.ParentIds != null)
            {
                SecondaryParentIds = new long[viewSettings.Secondary.ParentIds.Length];
                viewSettings.Secondary.ParentIds.CopyTo(SecondaryParentIds, 0);
            }
            ShowObjects = viewSettings.ShowObjects;
        }

        // set/get by class property 'Key'
        private string dictKey;

        /// <summary>
        /// Gets or sets the tags under primary visibility control.
        /// </summary>
        public string[] PrimaryTags
        {
            get => m_primaryTags;
            set
            {
                m_primaryTags = value;
                // Every setter clears the cached Key, so the next read rebuilds it.
                dictKey = null;
            }
        }
        private string[] m_primaryTags = System.Array.Empty<string>();

        /// <summary>
        /// Gets or sets the tags under secondary visibility control.
        ///
        /// <note>Will be <see langword="null"/> for merge mode off.</note>
        /// </summary>
        public string[] SecondaryTags
        {
            get => m_secondaryTags;
            set
            {
                m_secondaryTags = value;
                dictKey = null;
            }
        }
        private string[] m_secondaryTags;

        /// <summary>
        /// Gets or sets the object ids under parent visibility control.
        /// </summary>
        public long[] SecondaryParentIds
        {
            get => m_secondaryParentIds;
            set
            {
                m_secondaryParentIds = value;
                dictKey = null;
            }
        }
        private long[] m_secondaryParentIds = System.Array.Empty<long>();

        /// <summary>
        /// Gets or sets whether any visibility control tags should be visible at all.
        /// </summary>
        public bool ShowObjects
        {
            get => m_showObjects;
            set
            {
                m_showObjects = value;
                dictKey = null;
            }
        }
        private bool m_showObjects = true;

        /// <summary>
        /// Gets the unique key that represents this <see cref="ObjectVisibilitySettings"/> instance.
        /// </summary>
        internal string Key => dictKey ??= $"{string.Join(',', PrimaryTags)}_{(SecondaryTags != null ? string.Join(',', SecondaryTags) : "")}_{string.Join(',', SecondaryParentIds)}_{ShowObjects}";

        /// <summary>
        /// Identifies whether the given tags are under the control of this <see cref="ObjectVisibilitySettings"/> instance.
        /// </summary>
        /// <param name="tags">Tags to search for</param>
        /// <returns><see langword="true"/> if any tag is under this instances control, <see langword="false"/> otherwise</returns>
        internal bool Contains(string[] tags)
        {
            // Intersect throws if tags is null.
            bool result = PrimaryTags.Intersect(tags).Any();
            if (SecondaryTags != null)
            {
                result |= SecondaryTags.Intersect(tags).Any();
            }
            return result;
        }

        /// <summary>
        /// Identifies whether any tag in this instance is contained in the given <see cref="ObjectVisibilitySettings"/> instance.
        /// </summary>
        /// <param name="tagSet">Visibility setting to check against</param>
        /// <returns><see langword="true"/> if any tag is under this instances control, <see langword="false"/> otherwise</returns>
        internal bool Any(ObjectVisibilitySettings tagSet)
        {
            bool primary = PrimaryTags.Intersect(tagSet.PrimaryTags).Any();

            bool secondary = false;
            // The secondary tags are only compared when both sides have them.
            if (SecondaryTags != null && tagSet.SecondaryTags != null)
            {
                secondary = SecondaryTags.Intersect(tagSet.SecondaryTags).Any();
            }
            return primary || secondary;
        }

        /// <summary>
        /// Copies this instance.
        /// </summary>
        /// <returns>Copy of this instance</returns>
        internal ObjectVisibilitySettings Copy()
        {
            var result = new ObjectVisibilitySettings();
            result.ShowObjects = ShowObjects;
            result.PrimaryTags = new string[PrimaryTags.Length];
            PrimaryTags.CopyTo(result.PrimaryTags, 0);
            if (SecondaryTags != null)
            {
                result.SecondaryTags = new string[SecondaryTags.Length];
                SecondaryTags.CopyTo(result.SecondaryTags, 0);
            }
            result.SecondaryParentIds = new long[SecondaryParentIds.Length];
            SecondaryParentIds.CopyTo(result.SecondaryParentIds, 0);

            return result;
        }

        /// <summary>
        /// Merges the primary tags with the ones of the given <see cref="ObjectVisibilitySettings"/> instance.
        ///
        /// <note>
        /// Returns an empty list if any of the sets is empty.
        /// </note>
        /// </summary>
        /// <returns>A merged list of the primary tags</returns>
        internal string[] MergePrimary(ObjectVisibilitySettings other)
        {
            // If either primary set is empty the result is empty, not the other set. Otherwise
            // duplicates are removed and this instance's order comes first.
            if (PrimaryTags.Length == 0 || other.PrimaryTags.Length == 0)
                return System.Array.Empty<string>();

            var list = new List<string>();
            list.AddRange(PrimaryTags);
            foreach (string tag in other.PrimaryTags)
            {
                if (!list.Contains(tag))
                    list.Add(tag);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Merges the secondary tags with the ones of the given <see cref="ObjectVisibilitySettings"/> instance.
        /// </summary>
        /// <returns>A merged list of the secondary tags</returns>
        internal string[] MergeSecondary(ObjectVisibilitySettings other)
        {
            if(SecondaryTags == null && other.SecondaryTags == null)
                return null;
            // The result is empty when one side is null and the other is empty. Unlike primary
            // merging, secondary tags and parent ids are joined with duplicates kept.
            if (SecondaryTags == null && other.SecondaryTags.Length == 0 || other.SecondaryTags == null && SecondaryTags.Length == 0)
                return System.Array.Empty<string>();

            var list = new List<string>();
            if (SecondaryTags != null)
                list.AddRange(SecondaryTags);
            if (other.SecondaryTags != null)
                list.AddRange(other.SecondaryTags);
            return list.ToArray();
        }
        /// <summary>
        /// Merges the secondary parent ids with the ones of the given <see cref="ObjectVisibilitySettings"/> instance.
        /// </summary>
        /// <returns>A merged list of the secondary parent ids</returns>
        internal long[] MergeParentIds(ObjectVisibilitySettings other)
        {
            if (SecondaryParentIds.Length == 0 && other.SecondaryParentIds.Length == 0)
                return System.Array.Empty<long>();

            var list = new List<long>();
            list.AddRange(SecondaryParentIds);
            list.AddRange(other.SecondaryParentIds);
            return list.ToArray();
        }
    }
}
