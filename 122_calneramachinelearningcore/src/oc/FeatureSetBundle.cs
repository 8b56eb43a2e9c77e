/*
 * Groups feature sets under a Guid, and that Guid alone defines equality and hashing. Name and
 * FeatureSets can change without changing identity. Features flattens every set's features into
 * one sequence, and the runner reads its feature vector from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore;


namespace calnera.machinelearning.core.oc
{
    public class FeatureSetBundle
    {
        public Guid Id { get; }


        public string Name { get; set; }

        public ISet<FeatureSet> FeatureSets { get; set; } = new HashSet<FeatureSet>();

        public IEnumerable<Feature> Features => FeatureSets.SelectMany(fs => fs.Features);

        public int[] ObjectTypes()
        {
            var lst = calnera.objectstore.ObjectTypes.GetAll().Where(type => FeatureSets.SelectMany(set => set.Features).All(feature => feature.FeatureDescriptor?.IsObjectSupported((byte) type) ?? false)).ToArray();
            // When no type is supported by all features, the method falls back to [30], so callers
            // always get a non-empty array. An empty bundle passes All trivially and yields every
            // type.
            return lst.Length == 0 ? new[] { 30 } : lst;
        }

        public int LegacyObjectType()
        {
            var lst = ObjectTypes();
            return lst.Length == 1 && lst[0] == 40 ? 40 : 30;
        }

        public bool UsesChannels => FeatureSets.Any(fs => fs.UsesChannels);

        public FeatureSetBundle(Guid id) {
            Id = id;
        }

        public override bool Equals(object obj) {
            return obj is FeatureSetBundle other && Id == other.Id;
        }

        public override int GetHashCode()  {
            return Id.GetHashCode();
        }

        public override string ToString() {
            return $"[FeatureSetBundle-{Name}#{Id}]";
        }
    }
}
