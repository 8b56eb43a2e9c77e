/*
 * Compares features by the nullable long at one fixed value index, for sorting and for equality,
 * so that null features and missing values both sort first.
 */
using System;
using System.Collections.Generic;

namespace calnera.objectstore.features
{
    internal class Int64FeatureComparer : IComparer<IFeature>, IEqualityComparer<IFeature>
    {
        private readonly int m_index;

        public Int64FeatureComparer(int index)
        {
            m_index = index;
        }

        public int Compare(IFeature a, IFeature b)
        {
            if (ReferenceEquals(a, b))
                return 0;
            if (a == null)
                return -1;
            if (b == null)
                return 1;

            long? valueA = a.GetInt64Value(m_index);
            long? valueB = b.GetInt64Value(m_index);

            // A missing value sorts before any present one, so in an ascending sort, features that
            // lack the value gather at the start; two missing values count as equal.
            if (!valueA.HasValue && !valueB.HasValue)
                return 0;
            if (!valueA.HasValue)
                return -1;
            if (!valueB.HasValue)
                return 1;

            return valueA.Value.CompareTo(valueB.Value);
        }

        public bool Equals(IFeature x, IFeature y)
        {
            return Compare(x, y) == 0;
        }

        public int GetHashCode(IFeature obj)
        {
            // A null feature hashes to 0, and a long? without a value also hashes to 0 through
            // Nullable's GetHashCode.
            return obj?.GetInt64Value(m_index).GetHashCode() ?? 0;
        }
    }
}
