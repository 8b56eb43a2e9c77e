using calnera.objectstore.features;
using System.Collections.Concurrent;


namespace calnera.machinelearning.core.oc
{
    public class Feature
    {
        public IFeatureDescriptor<IFeature> FeatureDescriptor;
        public int ValueIndex = 0;
        public string Id;
        /// <summary>
        /// Two features are equal when they read the same value index of an equal descriptor; Id is
        /// not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Feature other && ValueIndex == other.ValueIndex && Equals(FeatureDescriptor, other.FeatureDescriptor);
        }

        /// <summary>
        /// Uses the reference hash, so equal features can hash differently and hash-based lookups
        /// will not match them by value.
        /// </summary>
        public override int GetHashCode() {
            return base.GetHashCode();
        }

        public override string ToString() {
            return FeatureDescriptor?.Name + "[" + ValueIndex.ToString() + "]";
        }
    }
}
