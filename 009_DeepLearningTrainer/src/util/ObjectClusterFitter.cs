using System.Collections.Generic;
using System.Linq;

using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using DeepLearningTrainer.data;

namespace DeepLearningTrainer.util
{
    /// <summary>
    /// Groups the object masks of one plane into clusters that are sampled together.
    /// </summary>
    internal static class ObjectClusterFitter
    {
        /// <summary>Masks sampled together and their common bounds.</summary>
        public class ObjectCluster
        {
            public RegionMask[] Masks { get; set; }
            public Bounds2D Bounds { get; set; }
        }

        /// <summary>
        /// Simple: one cluster per mask. BVH: clusters whose bounds overlap are merged (bottom-up,
        /// until no two clusters overlap), so each region sees all objects it touches.
        /// </summary>
        public static ObjectCluster[] Fit(RegionMask[] masks, ICancelMonitor monitor, ObjectClusterMethod method)
        {
            var clusters = masks.Where(m => m != null && !m.IsEmpty)
                .Select(m => new ObjectCluster { Masks = new[] { m }, Bounds = m.Bounds })
                .ToList();
            if (method == ObjectClusterMethod.Simple)
                return clusters.ToArray();

            bool merged = true;
            while (merged && !(monitor?.IsCanceled ?? false))
            {
                merged = false;
                for (int i = 0; i < clusters.Count && !merged; i++)
                {
                    for (int j = i + 1; j < clusters.Count; j++)
                    {
                        if (!Overlap(clusters[i].Bounds, clusters[j].Bounds))
                            continue;
                        clusters[i] = new ObjectCluster
                        {
                            Masks = clusters[i].Masks.Concat(clusters[j].Masks).ToArray(),
                            Bounds = Bounds2D.Union(clusters[i].Bounds, clusters[j].Bounds)
                        };
                        clusters.RemoveAt(j);
                        merged = true;
                        break;
                    }
                }
            }
            return clusters.ToArray();
        }

        private static bool Overlap(Bounds2D a, Bounds2D b)
        {
            return a.X1 <= b.X2 && b.X1 <= a.X2 && a.Y1 <= b.Y2 && b.Y1 <= a.Y2;
        }
    }
}
