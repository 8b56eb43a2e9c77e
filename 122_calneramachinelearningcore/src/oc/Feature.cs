/*
 * Identifies one scalar input to the classifier: a feature descriptor plus the index of one value
 * within that feature's output. Equality and hashing use only the descriptor and index and ignore
 * Id. ToString gives, for example, "Area[2]" for a descriptor named Area and index 2.
 */
using calnera.objectstore.features;
using System.Collections.Concurrent;


namespace calnera.machinelearning.core.oc
{
    public class Feature
    {
        public IFeatureDescriptor<IFeature> FeatureDescriptor;
        public int ValueIndex = 0;
        public string Id;
        public override bool Equals(object obj)
        {
            return obj is Feature other && ValueIndex == other.ValueIndex && Equals(FeatureDescriptor, other.FeatureDescriptor);
        }

        /// <summary>
        /// Combines the value index with the descriptor hash, so equal features hash alike.
        /// </summary>
        public override int GetHashCode() {
            unchecked
            {
                return (ValueIndex * 397) ^ (FeatureDescriptor?.GetHashCode() ?? 0);
            }
        }

        public override string ToString() {
            return FeatureDescriptor?.Name + "[" + ValueIndex.ToString() + "]";
        }
    }
}
