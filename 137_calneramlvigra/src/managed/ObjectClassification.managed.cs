// Managed side of calnera.ml_vigra: the decompiled C++/CLI file (left out) holds only the wrapper
// half; the VIGRA random forest it wrapped is written here in C# with the members the callers use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace calnera.ml_vigra
{
    public class FeatureStruct
    {
        private float[] features;

        private int feature_count;

        /// <summary>
        /// The whole list is one sample, so each value is one feature.
        /// </summary>
        public FeatureStruct(List<double> samples)
        {
            feature_count = samples.Count;
            features = samples.Select(s => (float)s).ToArray();
        }

        public FeatureStruct(List<List<float>> samples)
        {
            feature_count = samples[0].Count;
            features = new float[samples.Count * feature_count];
            int offset = 0;
            foreach (var sample in samples)
            {
                sample.CopyTo(features, offset);
                offset += feature_count;
            }
        }

        public float[] GetFeatures()
        {
            return features;
        }

        public int GetFeatureCount()
        {
            return feature_count;
        }

        public int GetSampleCount()
        {
            return features.Length / feature_count;
        }

        internal float Get(int sample, int feature)
        {
            return features[sample * feature_count + feature];
        }
    }

    /// <summary>
    /// Random forest over labelled feature vectors: bootstrap samples, Gini splits on a random
    /// subset of sqrt(features) per node, out-of-bag error from the samples each tree did not see.
    /// </summary>
    public partial class ObjectClassification : IDisposable
    {
        private const int TreeCount = 100;

        private List<Node> trees = new List<Node>();

        private int[] classes = new int[0];

        private int seed = 42;

        public ObjectClassification()
        {
        }

        /// <summary>
        /// Trains a new forest; returns the out-of-bag error rate (0..1).
        /// </summary>
        public double Train(FeatureStruct trainingData, int[] labels)
        {
            int n = trainingData.GetSampleCount();
            if (n == 0 || labels.Length != n)
            {
                throw new ArgumentException("training data and labels differ in count");
            }
            classes = labels.Distinct().OrderBy(l => l).ToArray();
            int[] y = labels.Select(l => Array.IndexOf(classes, l)).ToArray();
            var oobVotes = new int[n, classes.Length];
            trees = GrowForest(trainingData, y, classes.Length, TreeCount, new Random(seed), (tree, inBag) =>
            {
                for (int i = 0; i < n; i++)
                {
                    if (!inBag[i])
                    {
                        oobVotes[i, Argmax(tree.Find(trainingData, i).Distribution)]++;
                    }
                }
            });
            int seen = 0, wrong = 0;
            for (int i = 0; i < n; i++)
            {
                int votes = 0, best = 0;
                for (int c = 0; c < classes.Length; c++)
                {
                    votes += oobVotes[i, c];
                    if (oobVotes[i, c] > oobVotes[i, best]) best = c;
                }
                if (votes == 0) continue;
                seen++;
                if (best != y[i]) wrong++;
            }
            return seen == 0 ? 0.0 : (double)wrong / seen;
        }

        /// <summary>
        /// For each sample the label with the highest mean tree probability and that probability.
        /// </summary>
        public Tuple<int, double>[] GetLabels(FeatureStruct features)
        {
            if (trees.Count == 0)
            {
                throw new InvalidOperationException("The object classifier is not trained.");
            }
            int n = features.GetSampleCount();
            var result = new Tuple<int, double>[n];
            for (int i = 0; i < n; i++)
            {
                var sum = new double[classes.Length];
                foreach (var tree in trees)
                {
                    var d = tree.Find(features, i).Distribution;
                    for (int c = 0; c < sum.Length; c++) sum[c] += d[c];
                }
                int best = Argmax(sum);
                result[i] = Tuple.Create(classes[best], sum[best] / trees.Count);
            }
            return result;
        }

        public void Serialize(XmlElement element)
        {
            var forestElement = element.OwnerDocument.CreateElement("random_forest");
            var options = element.OwnerDocument.CreateElement("options");
            options.SetAttribute("tree_count", trees.Count.ToString(CultureInfo.InvariantCulture));
            forestElement.AppendChild(options);
            var extParam = element.OwnerDocument.CreateElement("ext-param");
            extParam.SetAttribute("classes", string.Join(" ", classes.Select(c => c.ToString(CultureInfo.InvariantCulture))));
            forestElement.AppendChild(extParam);
            var treesElement = element.OwnerDocument.CreateElement("decision-trees");
            foreach (var tree in trees)
            {
                var sb = new StringBuilder();
                tree.Write(sb);
                var treeElement = element.OwnerDocument.CreateElement("tree");
                treeElement.InnerText = sb.ToString().Trim();
                treesElement.AppendChild(treeElement);
            }
            forestElement.AppendChild(treesElement);
            element.AppendChild(forestElement);
        }

        public void Deserialize(XmlElement element)
        {
            trees = new List<Node>();
            classes = new int[0];
            foreach (XmlNode child in element.ChildNodes)
            {
                if (!(child is XmlElement forestElement)) continue;
                var extParam = (XmlElement)forestElement.SelectSingleNode("descendant::ext-param");
                var classText = extParam?.GetAttribute("classes") ?? "";
                classes = classText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                var treesElement = forestElement.SelectSingleNode("descendant::decision-trees");
                if (treesElement == null) continue;
                foreach (XmlNode treeNode in treesElement.ChildNodes)
                {
                    var tokens = treeNode.InnerText.Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    int pos = 0;
                    trees.Add(Node.Read(tokens, ref pos, classes.Length));
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            trees = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal static int Argmax(double[] values)
        {
            int best = 0;
            for (int i = 1; i < values.Length; i++) if (values[i] > values[best]) best = i;
            return best;
        }

        internal static List<Node> GrowForest(FeatureStruct data, int[] y, int classCount, int treeCount, Random random, Action<Node, bool[]> grown)
        {
            var forest = new ObjectClassification { classes = Enumerable.Range(0, classCount).ToArray() };
            int n = data.GetSampleCount();
            int mtry = Math.Max(1, (int)Math.Floor(Math.Sqrt(data.GetFeatureCount())));
            var trees = new List<Node>();
            for (int t = 0; t < treeCount; t++)
            {
                var inBag = new bool[n];
                var sample = new int[n];
                for (int i = 0; i < n; i++)
                {
                    sample[i] = random.Next(n);
                    inBag[sample[i]] = true;
                }
                var tree = forest.Grow(data, y, sample, mtry, random);
                trees.Add(tree);
                grown?.Invoke(tree, inBag);
            }
            return trees;
        }

        private Node Grow(FeatureStruct data, int[] y, int[] sample, int mtry, Random random)
        {
            var distribution = new double[classes.Length];
            foreach (var i in sample) distribution[y[i]]++;
            int pure = distribution.Count(d => d > 0);
            if (pure <= 1 || sample.Length < 2)
            {
                return Node.Leaf(Normalize(distribution));
            }
            int featureCount = data.GetFeatureCount();
            int bestFeature = -1;
            double bestThreshold = 0, bestGini = double.MaxValue;
            var candidates = Enumerable.Range(0, featureCount).OrderBy(_ => random.Next()).Take(mtry);
            foreach (int f in candidates)
            {
                var sorted = sample.OrderBy(i => data.Get(i, f)).ToArray();
                var left = new double[classes.Length];
                var right = (double[])distribution.Clone();
                for (int k = 0; k < sorted.Length - 1; k++)
                {
                    left[y[sorted[k]]]++;
                    right[y[sorted[k]]]--;
                    float a = data.Get(sorted[k], f), b = data.Get(sorted[k + 1], f);
                    if (a == b) continue;
                    double gini = Gini(left, k + 1) * (k + 1) + Gini(right, sorted.Length - k - 1) * (sorted.Length - k - 1);
                    if (gini < bestGini)
                    {
                        bestGini = gini;
                        bestFeature = f;
                        bestThreshold = (a + (double)b) / 2;
                    }
                }
            }
            if (bestFeature < 0)
            {
                return Node.Leaf(Normalize(distribution));
            }
            var leftSample = sample.Where(i => data.Get(i, bestFeature) <= bestThreshold).ToArray();
            var rightSample = sample.Where(i => data.Get(i, bestFeature) > bestThreshold).ToArray();
            return new Node
            {
                Feature = bestFeature,
                Threshold = bestThreshold,
                Left = Grow(data, y, leftSample, mtry, random),
                Right = Grow(data, y, rightSample, mtry, random),
            };
        }

        private static double Gini(double[] counts, int total)
        {
            double g = 1;
            foreach (var c in counts) g -= (c / total) * (c / total);
            return g;
        }

        private static double[] Normalize(double[] counts)
        {
            double sum = counts.Sum();
            return counts.Select(c => c / sum).ToArray();
        }

        internal class Node
        {
            public int Feature = -1;
            public double Threshold;
            public Node Left, Right;
            public double[] Distribution;

            public static Node Leaf(double[] distribution)
            {
                return new Node { Distribution = distribution };
            }

            public Node Find(System.Func<int, float> feature)
            {
                var node = this;
                while (node.Feature >= 0)
                {
                    node = feature(node.Feature) <= node.Threshold ? node.Left : node.Right;
                }
                return node;
            }

            public Node Find(FeatureStruct data, int sample)
            {
                var node = this;
                while (node.Feature >= 0)
                {
                    node = data.Get(sample, node.Feature) <= node.Threshold ? node.Left : node.Right;
                }
                return node;
            }

            public void Write(StringBuilder sb)
            {
                if (Feature < 0)
                {
                    sb.Append("L ").Append(string.Join(" ", Distribution.Select(d => d.ToString("R", CultureInfo.InvariantCulture)))).Append(' ');
                    return;
                }
                sb.Append("S ").Append(Feature.ToString(CultureInfo.InvariantCulture)).Append(' ')
                    .Append(Threshold.ToString("R", CultureInfo.InvariantCulture)).Append(' ');
                Left.Write(sb);
                Right.Write(sb);
            }

            public static Node Read(string[] tokens, ref int pos, int classCount)
            {
                if (tokens[pos++] == "L")
                {
                    var d = new double[classCount];
                    for (int c = 0; c < classCount; c++) d[c] = double.Parse(tokens[pos++], CultureInfo.InvariantCulture);
                    return Leaf(d);
                }
                var node = new Node
                {
                    Feature = int.Parse(tokens[pos++], CultureInfo.InvariantCulture),
                    Threshold = double.Parse(tokens[pos++], CultureInfo.InvariantCulture),
                };
                node.Left = Read(tokens, ref pos, classCount);
                node.Right = Read(tokens, ref pos, classCount);
                return node;
            }
        }
    }
}
