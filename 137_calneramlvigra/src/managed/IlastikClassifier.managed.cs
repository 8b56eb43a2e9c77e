// Managed side of vigraInterop's random-forest pixel classifier (the decompiled C++/CLI file, left
// out, wrapped VIGRA's native forest): a per-pixel feature buffer, the forest, its multi-threaded
// prediction and its XML (de)serialisation. Forests are stored in this assembly's own text form
// (the ObjectClassification tree form); VIGRA's native forest layout and ilastik's HDF5 project
// files need the native VIGRA/HDF5 libraries and are refused with a message.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using calnera.ImageAbstraction;
using calnera.ml_vigra;

namespace vigraInterop
{
    /// <summary>
    /// Float feature planes for every (image channel, feature); a feature has one plane per sample.
    /// The channel view selects the image channel GetFeatureBuffer returns features of.
    /// </summary>
    public partial class FeatureMultiBuffer : IDisposable
    {
        private readonly bool m_isIlastik;
        private readonly int m_width, m_height, m_depth, m_imageChannels;
        private readonly List<int> m_sampleCounts;
        private ImageBuffer[] m_buffers;
        private int m_channelView;

        public FeatureMultiBuffer(int width, int height, int depth, List<int> sampleCounts, int channels, bool ilastik)
        {
            m_width = width;
            m_height = height;
            m_depth = depth;
            m_imageChannels = Math.Max(1, channels);
            m_sampleCounts = new List<int>(sampleCounts);
            m_isIlastik = ilastik;
            m_buffers = new ImageBuffer[m_imageChannels * m_sampleCounts.Count];
            for (int c = 0; c < m_imageChannels; c++)
            {
                for (int f = 0; f < m_sampleCounts.Count; f++)
                {
                    var buffer = ImageBuffer.CreateNative(PixelType.Float32, width, height, depth, m_sampleCounts[f]);
                    buffer.Allocate();
                    buffer.Clear();
                    m_buffers[c * m_sampleCounts.Count + f] = buffer;
                }
            }
        }

        public void SetChannelView(int channelView)
        {
            if (channelView >= m_imageChannels)
            {
                throw new Exception("not enough channels to set channelView");
            }
            m_channelView = channelView;
        }

        public ImageBuffer GetFeatureBuffer(int feature)
        {
            return GetIlastikFeatureBuffer(feature, m_channelView);
        }

        public ImageBuffer GetIlastikFeatureBuffer(int feature, int channel)
        {
            return m_buffers[channel * m_sampleCounts.Count + feature];
        }

        public long PixelCount => (long)m_depth * m_height * m_width;

        public int Width => m_width;

        public int Height => m_height;

        public int Planes => m_depth;

        public int SampleCount => m_sampleCounts.Sum() * m_imageChannels;

        public int FeatureCount => m_sampleCounts.Count;

        public int GetFeatureSampleCount(int feature)
        {
            return m_sampleCounts[feature];
        }

        public bool IsIlastik => m_isIlastik;

        /// <summary>
        /// The feature vector of one pixel: channel by channel, feature by feature, sample by sample.
        /// </summary>
        internal unsafe void GetPixel(long pixel, float[] vector)
        {
            int k = 0;
            foreach (var buffer in m_buffers)
            {
                float* p = (float*)buffer.DataPtr;
                for (int s = 0; s < buffer.Channels; s++)
                {
                    vector[k++] = p[s * PixelCount + pixel];
                }
            }
        }

        private void DisposeBuffer()
        {
            if (m_buffers == null) return;
            foreach (var buffer in m_buffers) buffer.Dispose();
            m_buffers = null;
        }

        protected virtual void Dispose(bool disposing)
        {
            DisposeBuffer();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public class FeatureEvaluation
    {
        public double PermutationImportance;

        public double GiniImportance;

        public double[] ClassEvals;

        public FeatureEvaluation(int classCount)
        {
            ClassEvals = new double[classCount];
        }
    }

    public class VigraRandomForest : IDisposable
    {
        internal List<ObjectClassification.Node> Trees = new List<ObjectClassification.Node>();

        internal int ClassCount;

        internal int FeatureCount;

        internal int TreeCount = 100;

        private FeatureEvaluation[] evaluationOfFeatures = new FeatureEvaluation[0];

        public int GetClassCount()
        {
            return ClassCount;
        }

        public int GetFeatureCount()
        {
            return FeatureCount;
        }

        public FeatureEvaluation[] GetFeatureEvaluation()
        {
            return evaluationOfFeatures;
        }

        /// <summary>
        /// Grows the forest on labelled feature vectors (labels 0..classCount-1).
        /// </summary>
        public void Train(FeatureStruct features, int[] labels, int classCount)
        {
            ClassCount = classCount;
            FeatureCount = features.GetFeatureCount();
            Trees = ObjectClassification.GrowForest(features, labels, classCount, TreeCount, new Random(7), null);
        }

        internal void AddProbabilities(float[] vector, double[] sum)
        {
            foreach (var tree in Trees)
            {
                var d = tree.Find(f => vector[f]).Distribution;
                for (int c = 0; c < sum.Length && c < d.Length; c++) sum[c] += d[c];
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            Trees = new List<ObjectClassification.Node>();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public class IlastikClassifierInterop
    {
        public const long PreferedChunkSize = 1024;

        public IlastikClassifierInterop()
        {
        }

        /// <summary>
        /// Mean class probabilities of all trees of all forests per pixel, written planar (one
        /// PixelCount-long float plane per class) at probabilities; chunks of 1024 pixels run in
        /// parallel, a cancelled monitor stops between chunks.
        /// </summary>
        public unsafe void PredictProbabilitiesMultiThreaded(VigraRandomForest[] randomForests, FeatureMultiBuffer features, int classCount, nint probabilities, int numThreads, IProgressMonitor monitor)
        {
            var options = new ParallelOptions { MaxDegreeOfParallelism = numThreads == 0 ? Environment.ProcessorCount : numThreads };
            if (monitor is ICancelMonitor cancel) options.CancellationToken = cancel.Token;
            long pixelCount = features.PixelCount;
            long chunkCount = (pixelCount + PreferedChunkSize - 1) / PreferedChunkSize;
            monitor?.BeginTask("Predict probabilities", chunkCount);
            int treeTotal = randomForests.Sum(f => f.Trees.Count);
            float* output = (float*)probabilities;
            try
            {
                Parallel.For(0L, chunkCount, options, chunk =>
                {
                    var vector = new float[features.SampleCount];
                    var sum = new double[classCount];
                    long end = Math.Min(pixelCount, (chunk + 1) * PreferedChunkSize);
                    for (long p = chunk * PreferedChunkSize; p < end; p++)
                    {
                        features.GetPixel(p, vector);
                        Array.Clear(sum, 0, sum.Length);
                        foreach (var forest in randomForests) forest.AddProbabilities(vector, sum);
                        for (int c = 0; c < classCount; c++)
                        {
                            output[c * pixelCount + p] = treeTotal == 0 ? 0f : (float)(sum[c] / treeTotal);
                        }
                    }
                    monitor?.Worked(1);
                });
            }
            catch (OperationCanceledException)
            {
            }
            monitor?.Done();
        }
    }

    public class IlastikClassifierReader
    {
        public IlastikClassifierReader()
        {
        }

        public string ErrorMessage { get; private set; } = "";

        /// <summary>
        /// ilastik project files are HDF5, which needs the native HDF5/VIGRA libraries.
        /// </summary>
        public void Read(string filePath)
        {
            ErrorMessage = "Reading the ilastik classifier '" + Path.GetFileName(filePath) + "' needs the native VIGRA/HDF5 libraries, which this build lacks.";
            throw new NotSupportedException(ErrorMessage);
        }

        public VigraRandomForest[] GetClassifiers() => new VigraRandomForest[0];

        public int[] GetClassColors() => new int[0];

        public string[] GetClassNames() => new string[0];

        public string[] GetFeatureNames() => new string[0];

        public bool IsOldVersion() => false;

        public bool IsCreatedIn3dStack() => false;

        public void CloseFile()
        {
        }

        public static void LoadRandomForestOptions(VigraRandomForest forest, XmlElement element)
        {
            forest.TreeCount = ReadInt(element, "tree_count", forest.TreeCount);
        }

        public static void LoadRandomForestExtParams(VigraRandomForest forest, XmlElement element)
        {
            forest.ClassCount = ReadInt(element, "class_count", 0);
            forest.FeatureCount = ReadInt(element, "column_count", 0);
        }

        public static void LoadRandomForestDecisionTrees(VigraRandomForest forest, XmlElement element)
        {
            LoadTrees(forest, UnZipString(element.InnerText));
        }

        public static void LoadRandomForestDecisionTreesUnCompressed(VigraRandomForest forest, XmlElement element)
        {
            LoadTrees(forest, element.InnerText);
        }

        public static void SaveRandomForestOptions(VigraRandomForest forest, XmlElement element)
        {
            element.SetAttribute("tree_count", forest.Trees.Count.ToString(CultureInfo.InvariantCulture));
        }

        public static void SaveRandomForestExtParams(VigraRandomForest forest, XmlElement element)
        {
            element.SetAttribute("class_count", forest.ClassCount.ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("column_count", forest.FeatureCount.ToString(CultureInfo.InvariantCulture));
        }

        public static void SaveRandomForestDecisionTrees(VigraRandomForest forest, XmlElement element)
        {
            var sb = new StringBuilder();
            foreach (var tree in forest.Trees)
            {
                tree.Write(sb);
                sb.Append('\n');
            }
            element.InnerText = ZipString(sb.ToString());
        }

        private static void LoadTrees(VigraRandomForest forest, string text)
        {
            forest.Trees = new List<ObjectClassification.Node>();
            foreach (var line in text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var tokens = line.Split(new[] { ' ', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0) continue;
                int pos = 0;
                forest.Trees.Add(ObjectClassification.Node.Read(tokens, ref pos, forest.ClassCount));
            }
        }

        private static int ReadInt(XmlElement element, string name, int fallback)
        {
            return element != null && int.TryParse(element.GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : fallback;
        }

        /// <summary>gzip, then base64.</summary>
        private static string ZipString(string text)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        private static string UnZipString(string text)
        {
            using (var input = new MemoryStream(Convert.FromBase64String(text.Trim())))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// Labels from planar class probabilities (one Float32 channel per class).
    /// </summary>
    public class MaximumResponseThresholderUtil
    {
        public MaximumResponseThresholderUtil()
        {
        }

        /// <summary>
        /// 1 where the probability of the class reaches the threshold, otherwise 0.
        /// </summary>
        public static unsafe void ThresholdProbabilities(ImageBuffer probabilities, ImageBuffer result, int classToThreshold, double threshold)
        {
            float* p = (float*)probabilities.DataPtr + (long)classToThreshold * probabilities.PixelCount;
            long n = Math.Min(probabilities.PixelCount, result.PixelCount);
            for (long i = 0; i < n; i++)
            {
                SetLabel(result, i, p[i] >= threshold ? 1 : 0);
            }
        }

        /// <summary>
        /// Class index + 1 of the most probable active class, or 0 (background) when that
        /// probability is below the threshold.
        /// </summary>
        public static unsafe void MaximumResponse(ImageBuffer probabilities, ImageBuffer result, int channels, double threshold, List<bool> classActivation)
        {
            float* p = (float*)probabilities.DataPtr;
            long count = probabilities.PixelCount;
            long n = Math.Min(count, result.PixelCount);
            for (long i = 0; i < n; i++)
            {
                int best = -1;
                float bestValue = float.MinValue;
                for (int c = 0; c < channels; c++)
                {
                    if (classActivation != null && c < classActivation.Count && !classActivation[c]) continue;
                    float v = p[c * count + i];
                    if (v > bestValue)
                    {
                        bestValue = v;
                        best = c;
                    }
                }
                SetLabel(result, i, best >= 0 && bestValue >= threshold ? best + 1 : 0);
            }
        }

        private static unsafe void SetLabel(ImageBuffer result, long i, int label)
        {
            switch (result.PixelType)
            {
                case PixelType.UInt8: ((byte*)result.DataPtr)[i] = (byte)label; break;
                case PixelType.UInt16: ((ushort*)result.DataPtr)[i] = (ushort)label; break;
                case PixelType.UInt32: ((uint*)result.DataPtr)[i] = (uint)label; break;
                case PixelType.Float32: ((float*)result.DataPtr)[i] = label; break;
                default: throw new NotSupportedException(result.PixelType.ToString());
            }
        }
    }
}
