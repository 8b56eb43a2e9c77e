using System.Collections.Generic;

namespace calnera.objectstore.features
{
    /// <summary>
    /// An abstract base class for feature comparers that provides a framework 
    /// for comparing and checking equality of features of a specific type. 
    /// </summary>
    /// <typeparam name="T"> The type of feature to be compared, which must implement 'IFeature'.</typeparam>
    public abstract class FeatureComparer<T> : IComparer<IFeature>, IEqualityComparer<IFeature> where T : class, IFeature
    {
        /// <summary>
        /// Subclasses compare two non-null features that are already cast to T.
        /// </summary>
        protected abstract int CompareFeatures(T x, T y);
        protected abstract int GetHashCodeForFeature(T x);

        public int Compare(IFeature x, IFeature y)
        {
            // A feature that is not a T becomes null here, so it sorts first and counts as equal
            // to any other non-T.
            T a = x as T;
            T b = y as T;

            if (ReferenceEquals(a, b))
                return 0;
            
            if (a == null)
                return -1;
            
            if (b == null)
                return 1;

            return CompareFeatures(a, b);
        }

        public bool Equals(IFeature x, IFeature y)
        {
            return Compare(x, y) == 0;
        }

        public int GetHashCode(IFeature x)
        {
            // Non-T and null features hash to 0, matching their equality under Compare.
            if (!(x is T feature))
                return 0;

            return GetHashCodeForFeature(feature);
        }
    }
}
