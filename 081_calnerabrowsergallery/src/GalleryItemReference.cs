/*
 * Identifies one item by its group and index without holding the item itself. getItem looks the
 * item up through the group's indexer on every call, so the result follows whatever the group
 * holds at that index. Equality requires the same group instance and the same index, and the hash
 * code is computed once, in the constructor, from both.
 */
using System;


namespace calnera.browser.gallery
{
    public class GalleryItemReference : IEquatable<GalleryItemReference>
    {
        private GalleryItemGroup m_group;
        private int m_index;
        private int m_hashCode;

        public GalleryItemReference(GalleryItemGroup group, int idx)
        {
            m_group = group;
            m_index = idx;

            // A null group throws after the fields are set. The index is not range-checked here;
            // createReference in the group does that check.
            if (m_group == null)
            {
                throw new ArgumentNullException("group");
            }

            // The index hash and the group hash are combined by XOR. Equal references share group
            // and index, so they always get the same hash.
            m_hashCode = m_index.GetHashCode() ^ m_group.GetHashCode();

            GC.KeepAlive(this);
        }

        public GalleryItemGroup ItemGroup => m_group;

        public int Index => m_index;

        public GalleryItem getItem()
        {
            GalleryItem result = m_group[m_index];
            GC.KeepAlive(this);
            return result;
        }


        #region "Comparison support"

        /// <summary>
        /// Returns true if 'a' refers to the same item as 'b'.
        /// </summary>
        /// <remarks>
        /// <para>Two separately created references to the same item in the same
        /// group are equal.</para>
        /// </remarks>
        public static bool operator ==(GalleryItemReference a, GalleryItemReference b)
        {
            // Two nulls compare equal, while null against a non-null reference compares unequal.
            if (ReferenceEquals(a, b)) return true;
            if (a is null) return false;
            if (b is null) return false;

            bool result = ReferenceEquals(a.m_group, b.m_group) && a.m_index == b.m_index;

            return result;
        }


        public static bool operator !=(GalleryItemReference a, GalleryItemReference b)
        {
            return !(a == b);
        }


        public virtual bool Equals(GalleryItemReference other)
        {
            return this == other;
        }


        public override int GetHashCode()
        {
            // Returns the value cached at construction.
            return m_hashCode;
        }

    }
    #endregion
}
