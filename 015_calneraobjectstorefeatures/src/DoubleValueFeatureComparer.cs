/*
 * Orders and equates features by the double stored at one fixed value index, so one instance can
 * serve both for sorting and for hashed lookups of features.
 */
using System;
using System.Collections.Generic;

namespace calnera.objectstore.features
{
    public class DoubleValueFeatureComparer : IComparer<IFeature>, IEqualityComparer<IFeature>
    {
        private int m_valueIndex;

        public DoubleValueFeatureComparer(int valueIndex)
        {
            m_valueIndex = valueIndex;
        }

        public int Compare(IFeature a, IFeature b)
        {
            if (ReferenceEquals(a, b))
                return 0;
            
            // A null feature sorts before any non-null one; two nulls have already returned 0
            // through ReferenceEquals.
            if (a == null)
                return -1;
            
            if (b == null)
                return 1;
            
            return CompareFeature(a, b);
        }

        private int CompareFeature(IFeature a, IFeature b)
        {
            return a.GetDoubleValue(m_valueIndex).CompareTo(b.GetDoubleValue(m_valueIndex));
        }

        public bool Equals(IFeature x, IFeature y)
        {
            return Compare(x, y) == 0;
        }

        public int GetHashCode(IFeature obj)
        {
            // A null feature hashes to 0, which fits Equals treating two nulls as equal.
            return obj?.GetDoubleValue(m_valueIndex).GetHashCode() ?? 0;
        }
    }
}
