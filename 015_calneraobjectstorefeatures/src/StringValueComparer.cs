/*
 * Orders and equates features by the string at one fixed value index, using ordinal comparison,
 * which is case-sensitive and ignores culture.
 */
using System.Collections.Generic;

namespace calnera.objectstore.features
{
    public class StringValueComparer : IComparer<IFeature>, IEqualityComparer<IFeature>
    {
        private readonly int m_valueIndex;

        public StringValueComparer(int valueIndex)
        {
            m_valueIndex = valueIndex;
        }

        public int Compare(IFeature a, IFeature b)
        {
            if (ReferenceEquals(a, b))
                return 0;

            if (a == null)
                return -1;

            if (b == null)
                return 1;

            return CompareFeature(a, b);
        }

        private int CompareFeature(IFeature a, IFeature b)
        {
            // string.CompareOrdinal puts a null string before any non-null one, so features whose
            // value is null sort first, just as null features do.
            return string.CompareOrdinal(a.GetStringValue(m_valueIndex), b.GetStringValue(m_valueIndex));
        }

        public bool Equals(IFeature x, IFeature y)
        {
            return Compare(x, y) == 0;
        }

        public int GetHashCode(IFeature obj)
        {
            if (obj == null)
                return 0;

            string value = obj.GetStringValue(m_valueIndex);

            // Null features and null values hash to 0, and string hashing agrees with ordinal
            // equality.
            return value?.GetHashCode() ?? 0;
        }
    }
}
