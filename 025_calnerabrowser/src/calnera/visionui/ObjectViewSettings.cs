using System;
using System.Collections.Generic;

namespace calnera.visionui
{
    /// <summary>
    /// The objects a view of an image stack shows: from the document's store or the analysis
    /// data, the primary and secondary filter and how they combine, and which segments and tracks
    /// are drawn. A value: a view takes a changed copy back.
    /// </summary>
    public partial struct ObjectViewSettings : IEquatable<ObjectViewSettings>
    {
        /// <summary>Objects of the analysis data instead of the document's object store.</summary>
        public bool UseAnalysis { get; set; }

        public bool ShowObjects { get; set; }

        public bool ShowOnlySelected { get; set; }

        public ObjectFilterMode FilterMode { get; set; }

        /// <summary>The filter of the shown objects; null: no filter.</summary>
        public ObjectFilterSettings Primary { get; set; }

        /// <summary>The filter of the second set of objects (e.g. children); null: none.</summary>
        public ObjectFilterSettings Secondary { get; set; }

        public ObjectVisibility SegmentObjectVisibility { get; set; }

        public ObjectVisibility TrackObjectVisibility { get; set; }

        /// <summary>Both null, or the same items in the same order.</summary>
        public static bool IsEqual<T>(T[] a, T[] b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null || a.Length != b.Length)
                return false;
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < a.Length; i++)
            {
                if (!comparer.Equals(a[i], b[i]))
                    return false;
            }
            return true;
        }

        public bool Equals(ObjectViewSettings other)
        {
            return UseAnalysis == other.UseAnalysis
                && ShowObjects == other.ShowObjects
                && ShowOnlySelected == other.ShowOnlySelected
                && FilterMode == other.FilterMode
                && SegmentObjectVisibility == other.SegmentObjectVisibility
                && TrackObjectVisibility == other.TrackObjectVisibility
                && Primary == other.Primary
                && Secondary == other.Secondary;
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectViewSettings other && Equals(other);
        }

        public override int GetHashCode()
        {
            int hash = (UseAnalysis ? 1 : 0) | (ShowObjects ? 2 : 0) | (ShowOnlySelected ? 4 : 0);
            hash = hash * 31 + (int)FilterMode;
            hash = hash * 31 + (Primary?.GetHashCode() ?? 0);
            hash = hash * 31 + (Secondary?.GetHashCode() ?? 0);
            return hash;
        }

        public static bool operator ==(ObjectViewSettings a, ObjectViewSettings b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ObjectViewSettings a, ObjectViewSettings b)
        {
            return !a.Equals(b);
        }
    }
}
