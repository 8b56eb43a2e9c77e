/*
 * Puts custom features into an order where each one follows every custom feature it depends on.
 * FindCustomFeatures turns feature ids into registered custom descriptors. Resolve first walks
 * outward from the given features to collect every custom dependency as a DependencyNode. It then
 * repeatedly takes out a node with no remaining requirements.
 */
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.features
{
    static class DependencyResolver
    {
        /// <summary>
        /// Lazy: the registry is read while enumerating. Ids that are unknown, or that belong to
        /// descriptors that are not custom, are skipped silently.
        /// </summary>
        public static IEnumerable<ICustomFeatureDescriptor<IFeature>> FindCustomFeatures(IEnumerable<string> featureIds)
        {
            var registry = FeatureRegistry.Instance;

            foreach (var featureId in featureIds)
            {
                if (registry.GetFeatureDescriptor(featureId) is ICustomFeatureDescriptor<IFeature> feature)
                    yield return feature;
            }
        }

        public static IEnumerable<ICustomFeatureDescriptor<IFeature>> Resolve(IEnumerable<ICustomFeatureDescriptor<IFeature>> customFeatures)
        {
            // First phase: a breadth-first walk that builds one node per distinct descriptor.
            // Dependencies are enqueued, so features outside the input are pulled in too.
            var queue = new Queue<ICustomFeatureDescriptor<IFeature>>(customFeatures);
            var nodes = new Dictionary<ICustomFeatureDescriptor<IFeature>, DependencyNode>();

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                if (nodes.ContainsKey(current))
                    continue;

                var node = new DependencyNode(current);
                nodes.Add(current, node);

                foreach (var r in node.Required)
                    queue.Enqueue(r);
            }

            List<ICustomFeatureDescriptor<IFeature>> result = new List<ICustomFeatureDescriptor<IFeature>>();

            // Second phase removes leaves one at a time. For example, if A requires B and B
            // requires C, the result is C, B, A. If no leaf is left, the remaining nodes form a
            // cycle; a feature that requires itself also counts as one.
            while (nodes.Count > 0)
            {
                var leaf = nodes.Values.FirstOrDefault(x => x.Required.Count == 0);
                if (leaf is null)
                    throw new System.InvalidOperationException("cyclic dependency in features");

                result.Add(leaf.FeatureDescriptor);
                nodes.Remove(leaf.FeatureDescriptor);

                // Every Required entry is itself a node, because the first phase enqueued it, so
                // the removal eventually empties each list.
                foreach (var x in nodes.Values)
                    x.Required.Remove(leaf.FeatureDescriptor);
            }

            return result;
        }

        class DependencyNode
        {
            public DependencyNode(ICustomFeatureDescriptor<IFeature> featureDescriptor)
            {
                this.FeatureDescriptor = featureDescriptor;

                var dependencies = (featureDescriptor as IDependentFeatureDescriptor<IFeature>)?.Dependencies ?? [];
                // Distinct matters because List.Remove drops only one occurrence. A duplicated
                // dependency would keep Count above zero and be reported as a cycle. Dependencies
                // that are not custom are filtered out here and never constrain the order.
                this.Required = FindCustomFeatures(dependencies).Distinct().ToList();
            }

            public ICustomFeatureDescriptor<IFeature> FeatureDescriptor { get; }

            public List<ICustomFeatureDescriptor<IFeature>> Required { get; }
        }
    }
}
