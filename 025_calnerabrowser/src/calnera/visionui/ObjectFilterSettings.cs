using System;

namespace calnera.visionui
{
    /// <summary>
    /// Which objects of a store a view shows: by tags (any or all of them), parent objects,
    /// object types, and limited to the shown plane or time point. A null array means no filter
    /// on it.
    /// </summary>
    public partial class ObjectFilterSettings
    {
        public string[] Tags { get; set; }

        /// <summary>True: an object needs all of the tags; false: any of them.</summary>
        public bool AllTags { get; set; }

        public long[] ParentIds { get; set; }

        public int[] ObjectTypes { get; set; }

        /// <summary>Only objects on the shown plane.</summary>
        public bool CurrentZ { get; set; }

        /// <summary>Only objects at the shown time point.</summary>
        public bool CurrentT { get; set; }

        public ObjectFilterSettings Copy()
        {
            return new ObjectFilterSettings
            {
                Tags = (string[])Tags?.Clone(),
                AllTags = AllTags,
                ParentIds = (long[])ParentIds?.Clone(),
                ObjectTypes = (int[])ObjectTypes?.Clone(),
                CurrentZ = CurrentZ,
                CurrentT = CurrentT
            };
        }

        /// <summary>A copy of the settings, or new settings (no filter) when there are none.</summary>
        public static ObjectFilterSettings CopyOrDefault(ObjectFilterSettings settings)
        {
            return settings == null ? new ObjectFilterSettings() : settings.Copy();
        }

        /// <summary>A copy of the settings, or null when there are none.</summary>
        public static ObjectFilterSettings CopyOrNull(ObjectFilterSettings settings)
        {
            return settings?.Copy();
        }

        public static bool operator ==(ObjectFilterSettings a, ObjectFilterSettings b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if ((object)a == null || (object)b == null)
                return false;
            return a.AllTags == b.AllTags
                && a.CurrentZ == b.CurrentZ
                && a.CurrentT == b.CurrentT
                && ObjectViewSettings.IsEqual(a.Tags, b.Tags)
                && ObjectViewSettings.IsEqual(a.ParentIds, b.ParentIds)
                && ObjectViewSettings.IsEqual(a.ObjectTypes, b.ObjectTypes);
        }

        public static bool operator !=(ObjectFilterSettings a, ObjectFilterSettings b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj as ObjectFilterSettings;
        }

        public override int GetHashCode()
        {
            int hash = (AllTags ? 1 : 0) | (CurrentZ ? 2 : 0) | (CurrentT ? 4 : 0);
            hash = hash * 31 + (Tags?.Length ?? -1);
            hash = hash * 31 + (ParentIds?.Length ?? -1);
            hash = hash * 31 + (ObjectTypes?.Length ?? -1);
            return hash;
        }
    }
}
