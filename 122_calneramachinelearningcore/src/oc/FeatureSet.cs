/*
 * A named, ordered list of features. Two sets are equal only when their names match and their
 * features match position by position. The hash uses the name alone, which stays consistent
 * because equal sets always share a name.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore;
using calnera.objectstore.features;


namespace calnera.machinelearning.core.oc
{
    public class FeatureSet
    {
        public string Name { get; set; }

        public List<Feature> Features { get; set; }

        public FeatureSet(string name) : this(name, new List<Feature>()) { }


        public FeatureSet(string name, IEnumerable<Feature> features)
        {
            Name = name;
            Features = new List<Feature>(features);
        }

        public int LegacyObjectType()
        {
            var lst = ObjectTypes.GetAll().Where(type => Features.All(feature => feature.FeatureDescriptor?.IsObjectSupported((byte) type) ?? false)).ToArray();
            // Returns 40 only when 40 is the single object type that every feature supports.
            // Otherwise, including when no type or several types fit, it returns 30.
            return lst.Length == 1 && lst[0] == 40 ? 40 : 30;
        }

        public bool UsesChannels => Features != null && Features.Any(f => f.FeatureDescriptor is IChannelFeatureDescriptor<IFeature>);

        public override bool Equals(object obj) {
            return obj.GetType() == GetType() && Equals((FeatureSet) obj);
        }

        public override int GetHashCode() {
            return Name.GetHashCode();
        }

        private bool Equals(FeatureSet other) {
            var result = other.Name == Name;
            // Differing lengths end the comparison before the loop, so indexing other.Features
            // stays in range.
            if (Features.Count != other.Features.Count) {
                return false;
            }

            for (var i = 0; i < Features.Count; i++) {
                result &= Features[i].Equals(other.Features[i]);
            }

            return result;
        }
    }
}
