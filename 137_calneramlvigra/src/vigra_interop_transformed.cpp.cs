/*
 * Wraps native random-forest data and feature volumes for managed callers. It flattens sample
 * lists into float arrays, describes multi-channel feature volumes and the tile size they can be
 * cut into, predicts per-pixel class probabilities over fixed-size chunks in parallel, and writes
 * forests to XML. Prediction runs from PredictProbabilitiesMultiThreaded into
 * PredictProbabilitiesRunner, which sums class weights once and gives each worker thread its own
 * native state from InitLocal. The native objects are held as raw pointers and released in
 * Dispose. The reader helpers gzip and Base64-encode XML content, and the msclr.interop types hand
 * out native string copies and free them on Dispose.
 */
namespace calnera.ml_vigra
{
  public class FeatureStruct
  {
    /// <summary>
    /// Row-major storage: sample i's values start at index i * feature_count.
    /// </summary>
    private float[] features;

    private int feature_count;

    /// <summary>
    /// Builds a single sample, so feature_count equals the value count and GetSampleCount gives 1;
    /// for example [0.5, 1.25, 3] becomes three floats, each narrowed from double to float.
    /// </summary>
    public FeatureStruct(global::System.Collections.Generic.List<double> samples)
    {
      feature_count = samples.Count;
      int count = samples.Count;
      features = new float[count];
      for (int i = 0; i < count; i++)
      {
        features[i] = (float)samples[i];
      }
    }

    /// <summary>
    /// Needs at least one row, because samples[0] fixes the row length, and the layout assumes
    /// every row has that length; three rows of 4 give 12 floats, with row 2 copied in at offset 8.
    /// </summary>
    public FeatureStruct(global::System.Collections.Generic.List<global::System.Collections.Generic.List<float>> samples)
    {
      feature_count = samples[0].Count;
      int featureCount = samples[0].Count;
      int sampleCount = samples.Count;
      features = new float[sampleCount * featureCount];
      int offset = 0;
      for (int i = 0; i < sampleCount; i++)
      {
        samples[i].CopyTo(features, offset);
        offset += featureCount;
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
      // Integer division recovers the row count from the flat length, for example 12 / 4 = 3.
      return features.Length / feature_count;
    }
  }
}

namespace vigraInterop
{
  public partial class FeatureMultiBuffer : global::System.IDisposable
  {
    private bool m_isIlastik;

    private int m_width;

    private int m_height;

    private int m_depth;

    /// <summary>
    /// Channel count that a target buffer must match exactly in FillRegionBuffer.
    /// </summary>
    private int m_totalSamples;

    private int m_imageChannels;

    private int m_channelView;

    private int m_featuresPerChannel;

    /// <summary>
    /// Channels per feature; FillRegionBuffer walks these in order to place each feature's channel
    /// block.
    /// </summary>
    private global::System.Collections.Generic.List<int> m_sampleCounts;

    private unsafe float** m_buffers;

    public void SetChannelView(int channelView)
    {
      // Only the upper bound is checked here: with 3 image channels, views 0 to 2 are accepted and
      // 3 throws.
      if (channelView >= m_imageChannels)
      {
        throw new global::System.Exception("not enough channels to set channelView");
      }
      m_channelView = channelView;
    }

    public global::Point GetMaxTileSize()
    {
      // Starting at 1 instead of 0 keeps the divisor positive when the list is empty or every
      // count is 0.
      int maxSamples = 1;
      foreach (int count in m_sampleCounts)
      {
        if (count > maxSamples)
        {
          maxSamples = count;
        }
      }

      global::Point size = default(global::Point);
      if (m_depth > 1)
      {
        // The division is integer division done before the cast, so Floor changes nothing; with
        // maxSamples 8 this gives 67108864.
        double pixels = global::System.Math.Floor((double)(536870912 / maxSamples));
        // The exponent is just under one third, roughly a cube root: 67108864 raised to it is
        // about 403.9, so the edge is 403, and each axis is then clipped to the volume's size.
        int edge = (int)global::System.Math.Floor(global::System.Math.Pow(pixels, 0.3330000042915344));
        size.X = global::System.Math.Min(edge, m_width);
        size.Y = global::System.Math.Min(edge, m_height);
        size.Z = global::System.Math.Min(edge, m_depth);
      }
      else
      {
        double pixels = global::System.Math.Floor((double)(536870912 / maxSamples));
        // In 2D the square root is used: 67108864 gives an edge of 8192, clipped to the width and
        // height, with a single plane.
        int edge = (int)global::System.Math.Floor(global::System.Math.Pow(pixels, 0.5));
        size.X = global::System.Math.Min(edge, m_width);
        size.Y = global::System.Math.Min(edge, m_height);
        size.Z = 1;
      }
      return size;
    }

    public void FillRegionBuffer(global::calnera.ImageAbstraction.ImageBuffer buffer, global::Point offset)
    {
      // The region at the offset must fit inside the volume: for a width of 100, a 40-wide buffer
      // at X offset 70 needs 110 and throws; the buffer must also be allocated, float, and have
      // exactly m_totalSamples channels.
      if (m_width < buffer.Width + offset.X
        || m_height < buffer.Height + offset.Y
        || m_depth < buffer.Planes + offset.Z
        || m_totalSamples != buffer.Channels
        || buffer.PixelType != global::calnera.ImageAbstraction.PixelType.Float
        || !buffer.IsAllocated)
      {
        throw new global::System.Exception("Cannot copy subBuffer: Invaild Buffer sizes");
      }

      // Each feature gets a view that starts where the previous feature's channels end: counts [3,
      // 1, 4] give views at channels 0, 3 and 4, which together cover the buffer only if the
      // counts add up to m_totalSamples.
      int channelOffset = 0;
      for (int feature = 0; feature < m_sampleCounts.Count; feature++)
      {
        global::calnera.ImageAbstraction.ImageBuffer view = GetChannelView(buffer, channelOffset, m_sampleCounts[feature]);
        CopyFeatureSubBuffer(feature, view, offset);
        channelOffset += m_sampleCounts[feature];
      }
    }

    public long PixelCount
    {
      // Multiplying as long keeps large volumes from overflowing int, for example 2048 × 2048 ×
      // 1024 = 2^32.
      get { return (long)m_depth * (long)m_height * m_width; }
    }

    public int Width
    {
      get { return m_width; }
    }

    public int Height
    {
      get { return m_height; }
    }

    public int Planes
    {
      get { return m_depth; }
    }

    public int SampleCount
    {
      get { return m_totalSamples; }
    }

    public int FeatureCount
    {
      // Counts features, not channels; GetFeatureSampleCount gives the channel count of one
      // feature.
      get { return m_sampleCounts.Count; }
    }

    public int GetFeatureSampleCount(int feature)
    {
      return m_sampleCounts[feature];
    }

    public bool IsIlastik
    {
      [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
      get { return m_isIlastik; }
    }

    protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      // Releases the native buffers whatever the disposing flag says.
      DisposeBuffer();
    }

    public void Dispose()
    {
      Dispose(true);
      global::System.GC.SuppressFinalize(this);
    }
  }

  public class FeatureEvaluation
  {
    public double PermutationImportance;

    public double GiniImportance;

    /// <summary>
    /// One slot per class, sized by the constructor; the two importance fields start at 0.
    /// </summary>
    public double[] ClassEvals;

    public FeatureEvaluation(int classCount)
    {
      ClassEvals = new double[classCount];
    }
  }

  public partial class ProbabilityArrayType : global::System.IDisposable
  {
    private unsafe global::vigra.ih* m_impl;

    public unsafe ProbabilityArrayType()
    {
      // The 64-byte block from Module1.@new is handed back to Module1.delete with the same size
      // only if the constructing call throws, and the exception still propagates; a null block
      // leaves m_impl null.
      global::vigra.ih* memory = (global::vigra.ih*)global::Module1.@new(64ul);
      bool constructed = false;
      global::vigra.ih* impl;
      try
      {
        impl = memory != null ? global::Module1.avg(memory) : null;
        // This flag is set only after the constructing call returns, which is how the finally
        // block tells success from an exception.
        constructed = true;
      }
      finally
      {
        if (!constructed)
        {
          global::Module1.delete((void*)memory, 64ul);
        }
      }
      m_impl = impl;
    }

    internal unsafe global::vigra.ih* GetInternal()
    {
      return m_impl;
    }

    protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      ReleaseImpl();
    }

    public void Dispose()
    {
      Dispose(true);
      global::System.GC.SuppressFinalize(this);
    }
  }

  public class VigraRandomForest : global::System.IDisposable
  {
    private unsafe global::vigra.im* m_impl;

    private global::vigraInterop.FeatureEvaluation[] evaluationOfFeatures;

    private unsafe void ReleaseImpl()
    {
      // Clearing m_impl after release makes a second Dispose do nothing, and Module1.delete gets
      // the same 264-byte size used for this object.
      global::vigra.im* impl = m_impl;
      if (impl != null)
      {
        global::Module1.auy(impl);
        global::Module1.delete((void*)impl, 264ul);
        m_impl = null;
      }
    }

    public global::vigraInterop.FeatureEvaluation[] GetFeatureEvaluation()
    {
      return evaluationOfFeatures;
    }

    internal unsafe void PredictProbabilities(global::vigra.ij* features, global::vigra.ij* probabilities)
    {
      // Passes both native arrays straight through, so it needs a forest that has not been
      // disposed.
      global::Module1.cur(m_impl, features, probabilities);
    }

    internal unsafe global::vigra.im* GetVigraClassifier()
    {
      return m_impl;
    }

    internal unsafe void OptionsMakeMap(global::std.gc* valueMap)
    {
      // The forest pointer is reinterpreted as RandomForestOptions, so the options are read from
      // the start of the native forest object.
      global::Module1.ann((global::vigra.RandomForestOptions*)m_impl, valueMap);
    }

    internal unsafe void ExtParamMakeMap(global::std.gc* valueMap)
    {
      global::Module1.avk(global::Module1.avm(m_impl), valueMap);
    }

    internal unsafe void OptionsMakeFromMap(global::std.gc* valueMap)
    {
      global::Module1.anm((global::vigra.RandomForestOptions*)m_impl, valueMap);
    }

    protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      ReleaseImpl();
    }

    public void Dispose()
    {
      Dispose(true);
      global::System.GC.SuppressFinalize(this);
    }
  }

  public class IlastikClassifierInterop
  {
    public IlastikClassifierInterop()
    {
    }

    public void PredictProbabilitiesMultiThreaded(global::vigraInterop.VigraRandomForest[] randomForests, global::vigraInterop.FeatureMultiBuffer features, int classCount, nint probabilities, int numThreads, global::calnera.ImageAbstraction.IProgressMonitor monitor)
    {
      global::System.Threading.Tasks.ParallelOptions options = new global::System.Threading.Tasks.ParallelOptions();
      // Zero threads means one per logical processor; any other value caps parallelism at that
      // number.
      options.MaxDegreeOfParallelism = numThreads == 0 ? global::System.Environment.ProcessorCount : numThreads;
      // The monitor must also implement ICancelMonitor, or this cast throws before any work
      // starts; its token lets Parallel.For stop scheduling chunks.
      options.CancellationToken = ((global::calnera.ImageAbstraction.ICancelMonitor)monitor).Token;

      long pixelCount = features.PixelCount;
      // Ceiling division: 2500 pixels with 1024-pixel chunks gives (2500 + 1023) / 1024 = 3
      // chunks, and the last chunk is partial.
      long chunkCount = (pixelCount + global::y.PredictProbabilitiesRunner.PREFERED_CHUNK_SIZE - 1L) / global::y.PredictProbabilitiesRunner.PREFERED_CHUNK_SIZE;
      monitor.BeginTask("Predict probabilities", (double)chunkCount);

      // One runner serves all threads and holds the shared inputs and the output pointer.
      global::y.PredictProbabilitiesRunner runner = new global::y.PredictProbabilitiesRunner(randomForests, features, pixelCount, classCount, probabilities);
      runner.SetMonitor(monitor);
      try
      {
        // InitLocal runs once per worker to build its thread-local state, Run handles one chunk
        // index at a time with that state, and LocalFinally gets the state when the worker
        // finishes.
        global::System.Threading.Tasks.Parallel.For<nint>(
          0L,
          chunkCount,
          options,
          new global::System.Func<nint>(runner.InitLocal),
          new global::System.Func<long, global::System.Threading.Tasks.ParallelLoopState, nint, nint>(runner.Run),
          new global::System.Action<nint>(runner.LocalFinally));
      }
      catch (global::System.OperationCanceledException)
      {
      }
      // Runs after normal completion and after cancellation, because OperationCanceledException is
      // swallowed; any other exception from the loop skips this call.
      monitor.Done();
    }
  }
}

namespace y
{
  internal partial class PredictProbabilitiesRunner
  {
    private global::vigraInterop.VigraRandomForest[] m_randomForests;

    private global::vigraInterop.FeatureMultiBuffer m_features;

    private nint m_probabilities;

    private long m_pixelCount;

    private int m_classCount;

    private double[] m_classWeightsSum;

    private global::calnera.ImageAbstraction.IProgressMonitor m_monitor;

    public PredictProbabilitiesRunner(global::vigraInterop.VigraRandomForest[] randomForests, global::vigraInterop.FeatureMultiBuffer features, long pixelCount, int classCount, nint probabilities)
    {
      m_randomForests = randomForests;
      m_features = features;
      m_probabilities = probabilities;
      m_pixelCount = pixelCount;
      m_classCount = classCount;
      // One total per class, summed over all forests: class weights of 1.0 and 0.5 in two forests
      // give 1.5 for that class.
      m_classWeightsSum = new double[classCount];
      for (int classIndex = 0; classIndex < classCount; classIndex++)
      {
        m_classWeightsSum[classIndex] = 0d;
        for (int forest = 0; forest < m_randomForests.Length; forest++)
        {
          m_classWeightsSum[classIndex] += m_randomForests[forest].GetClassWeight(classIndex);
        }
      }
    }

    /// <summary>
    /// Called once per worker thread; each thread gets its own native block sized by the chunk
    /// size, the feature channel count and the class count, so threads share no scratch memory.
    /// </summary>
    public unsafe nint InitLocal()
    {
      ThreadLocalData* memory = (ThreadLocalData*)global::Module1.@new(56ul);
      bool constructed = false;
      ThreadLocalData* data;
      try
      {
        // The 56-byte block is handed back to Module1.delete only if this constructing call
        // throws; a null block yields a null pointer.
        data = memory != null ? global::Module1.ava(memory, PREFERED_CHUNK_SIZE, m_features.SampleCount, m_classCount) : null;
        constructed = true;
      }
      finally
      {
        if (!constructed)
        {
          global::Module1.delete((void*)memory, 56ul);
        }
      }
      return new global::System.IntPtr((void*)data);
    }

    public void SetMonitor(global::calnera.ImageAbstraction.IProgressMonitor monitor)
    {
      m_monitor = monitor;
    }

    /// <summary>
    /// Used for both the chunk count and each thread's buffer size, so changing it changes both
    /// together.
    /// </summary>
    public static int PREFERED_CHUNK_SIZE = 1024;
  }
}

namespace vigraInterop
{
  public class IlastikClassifierReader
  {
    public string ErrorMessage;

    private unsafe global::vigra.HDF5File* m_hdf5File;

    private bool m_oldVersion;

    public IlastikClassifierReader()
    {
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    public bool IsOldVersion()
    {
      return m_oldVersion;
    }

    public unsafe void CloseFile()
    {
      // Passes the stored file pointer on as it is.
      global::Module1.axt(m_hdf5File);
    }

    private static void CompressElementContent(global::System.Xml.XmlElement el)
    {
      // Replaces the element's markup with Base64 text, which needs no escaping inside XML;
      // UnCompressElementContent reverses it.
      el.InnerXml = ZipString(el.InnerXml);
    }

    private static void UnCompressElementContent(global::System.Xml.XmlElement el)
    {
      // The decompressed text is assigned as markup, so it must be well-formed XML for this
      // element.
      el.InnerXml = UnZipString(el.InnerXml);
    }

    private static string ZipString(string str)
    {
      // Chain: UTF-8 bytes, then gzip, then Base64.
      using (global::System.IO.MemoryStream input = new global::System.IO.MemoryStream(global::System.Text.Encoding.UTF8.GetBytes(str)))
      using (global::System.IO.MemoryStream output = new global::System.IO.MemoryStream())
      using (global::System.IO.Compression.GZipStream zip = new global::System.IO.Compression.GZipStream(output, global::System.IO.Compression.CompressionMode.Compress))
      {
        input.CopyTo(zip);
        // Closing the gzip stream writes its final block into output before ToArray reads it, and
        // MemoryStream.ToArray still works after close; without this step the archive would be
        // truncated.
        zip.Close();
        return global::System.Convert.ToBase64String(output.ToArray());
      }
    }

    private static string UnZipString(string @string)
    {
      // Reverses ZipString: Base64 to bytes, gunzip, then UTF-8 text; input that is not Base64
      // throws FormatException.
      using (global::System.IO.MemoryStream input = new global::System.IO.MemoryStream(global::System.Convert.FromBase64String(@string)))
      using (global::System.IO.MemoryStream output = new global::System.IO.MemoryStream())
      using (global::System.IO.Compression.GZipStream zip = new global::System.IO.Compression.GZipStream(input, global::System.IO.Compression.CompressionMode.Decompress))
      {
        zip.CopyTo(output);
        zip.Close();
        return global::System.Text.Encoding.UTF8.GetString(output.ToArray());
      }
    }
  }
}

namespace msclr.interop
{
  internal class context_node_base
  {
    public context_node_base()
    {
    }

    public static bool _Needs_Context = true;
  }

  internal class NativeBufferHandle : global::msclr.interop.context_node_base, global::System.IDisposable
  {
    private unsafe sbyte* _ptr;

    private unsafe void FreeBuffer()
    {
      global::Module1.cuo((void*)_ptr);
    }

    protected virtual unsafe void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      FreeBuffer();
    }

    public void Dispose()
    {
      Dispose(true);
      global::System.GC.SuppressFinalize(this);
    }
  }

  internal partial class UnicodeStringMarshaler : global::msclr.interop.context_node_base, global::System.IDisposable
  {
    private nint _ip;

    public unsafe UnicodeStringMarshaler(char** _to_object, string _from_object)
    {
      // The unmanaged UTF-16 copy is written into the caller's pointer slot and stays valid only
      // until this marshaler is disposed.
      _ip = global::System.Runtime.InteropServices.Marshal.StringToHGlobalUni(_from_object);
      *_to_object = (char*)_ip.ToPointer();
    }

    protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      FreeString();
    }

    public void Dispose()
    {
      Dispose(true);
      global::System.GC.SuppressFinalize(this);
    }
  }

  internal class marshal_context : global::System.IDisposable
  {
    /// <summary>
    /// Holds the helper objects this context created; CleanUp disposes every one that implements
    /// IDisposable.
    /// </summary>
    internal readonly global::System.Collections.Generic.LinkedList<object> _clean_up_list = new global::System.Collections.Generic.LinkedList<object>();

    public marshal_context()
    {
    }

    private void CleanUp()
    {
      foreach (object node in _clean_up_list)
      {
        global::System.IDisposable disposable = node as global::System.IDisposable;
        if (disposable != null)
        {
          disposable.Dispose();
        }
      }
    }

    protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      // Cleanup runs only on an explicit Dispose; with disposing false nothing is released.
      if (disposing)
      {
        CleanUp();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      global::System.GC.SuppressFinalize(this);
    }
  }
}

namespace calnera.ml_vigra
{
  public class RandomForestPtr : global::System.IDisposable
  {
    public unsafe global::vigra.jf* Ptr;

    public unsafe global::vigra.rf.visitors.OOB_Error* oobVisitor;

    private unsafe void ReleaseNative()
    {
      // Forest and visitor are checked and released on their own, each pointer is cleared, and a
      // repeated Dispose is a no-op; the sizes passed to delete must match each object.
      global::vigra.jf* forest = Ptr;
      if (forest != null)
      {
        global::Module1.bck(forest);
        global::Module1.delete((void*)forest, 264ul);
        Ptr = null;
      }
      global::vigra.rf.visitors.OOB_Error* visitor = oobVisitor;
      if (visitor != null)
      {
        global::Module1.bcl(visitor);
        global::Module1.delete((void*)visitor, 200ul);
        oobVisitor = null;
      }
    }

    protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      ReleaseNative();
    }

    public void Dispose()
    {
      Dispose(true);
      global::System.GC.SuppressFinalize(this);
    }
  }

  public partial class ObjectClassification : global::System.IDisposable
  {
    private global::System.Collections.Generic.List<global::calnera.ml_vigra.RandomForestPtr> randomForests;

    public ObjectClassification()
    {
      randomForests = new global::System.Collections.Generic.List<global::calnera.ml_vigra.RandomForestPtr>();
    }

    public void Serialize(global::System.Xml.XmlElement element)
    {
      foreach (global::calnera.ml_vigra.RandomForestPtr forest in randomForests)
      {
        // Each forest becomes a random_forest element with options, ext-param and decision-trees
        // children in that order, appended to element.
        global::System.Xml.XmlElement forestElement = element.OwnerDocument.CreateElement("random_forest");

        global::System.Xml.XmlElement optionsElement = forestElement.OwnerDocument.CreateElement("options");
        SerializeOptions(forest, optionsElement);
        forestElement.AppendChild(optionsElement);

        global::System.Xml.XmlElement extParamElement = forestElement.OwnerDocument.CreateElement("ext-param");
        SerializeExtParams(forest, extParamElement);
        forestElement.AppendChild(extParamElement);

        global::System.Xml.XmlElement treesElement = forestElement.OwnerDocument.CreateElement("decision-trees");
        SerializeDecisionTrees(forest, treesElement);
        forestElement.AppendChild(treesElement);

        element.AppendChild(forestElement);
      }
    }

    public void Deserialize(global::System.Xml.XmlElement element)
    {
      // Builds a new list of forests, one for each child of element.
      randomForests = new global::System.Collections.Generic.List<global::calnera.ml_vigra.RandomForestPtr>();
      // Every child node is cast to XmlElement, so element must hold only element children; text
      // or comment nodes would throw InvalidCastException.
      foreach (global::System.Xml.XmlElement forestElement in element.ChildNodes)
      {
        global::calnera.ml_vigra.RandomForestPtr forest = new global::calnera.ml_vigra.RandomForestPtr();
        // The descendant axis finds the first matching element at any depth under forestElement,
        // and the three parts load in the same order Serialize wrote them.
        DeserializeOptions(forest, (global::System.Xml.XmlElement)forestElement.SelectSingleNode("descendant::options"));
        DeserializeExtParams(forest, (global::System.Xml.XmlElement)forestElement.SelectSingleNode("descendant::ext-param"));
        DeserializeDecisionTrees(forest, (global::System.Xml.XmlElement)forestElement.SelectSingleNode("descendant::decision-trees"));
        randomForests.Add(forest);
      }
    }

    protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      // The RandomForestPtr instances are disposed before the reference is dropped.
      if (randomForests != null)
      {
        foreach (global::calnera.ml_vigra.RandomForestPtr forest in randomForests)
        {
          if (forest != null)
          {
            forest.Dispose();
          }
        }
      }
      randomForests = null;
    }

    public void Dispose()
    {
      Dispose(true);
      global::System.GC.SuppressFinalize(this);
    }
  }
}

namespace vigraInterop
{
  public class VigraStepSize
  {
    public double StepSizeX;

    public double StepSizeY;

    public double StepSizeZ;

    /// <summary>
    /// Same step on all three axes.
    /// </summary>
    public VigraStepSize(double step)
    {
      StepSizeX = step;
      StepSizeY = step;
      StepSizeZ = step;
    }

    public VigraStepSize(double stepX, double stepY, double stepZ)
    {
      StepSizeX = stepX;
      StepSizeY = stepY;
      StepSizeZ = stepZ;
    }
  }

  public class VigraSigma
  {
    public double SigmaX;

    public double SigmaY;

    public double SigmaZ;

    /// <summary>
    /// Same sigma on all three axes.
    /// </summary>
    public VigraSigma(double sigma)
    {
      SigmaX = sigma;
      SigmaY = sigma;
      SigmaZ = sigma;
    }

    public VigraSigma(double sigmaX, double sigmaY, double simgaZ)
    {
      SigmaX = sigmaX;
      SigmaY = sigmaY;
      SigmaZ = simgaZ;
    }
  }

  public class VigraFeatureCalculation
  {
    public VigraFeatureCalculation()
    {
    }
  }

  public class MaximumResponseThresholderUtil
  {
    public MaximumResponseThresholderUtil()
    {
    }
  }

  public class PreviewUtil
  {
    private static int ComputeColorComponent(double value, double min, double max)
    {
      // Maps value linearly onto min..max: min 10, max 20, value 15 gives 0.5, which scales to
      // 127.
      double ratio = (value - min) / (max - min);
      // min equal to max with value equal to min gives 0/0; that NaN is treated as 0.
      if (double.IsNaN(ratio))
      {
        ratio = 0d;
      }
      // Clamping to [0, 1] caps out-of-range values, including the infinities from a zero range,
      // at 0 or 255, and the cast truncates toward zero.
      return (int)(global::System.Math.Max(0d, global::System.Math.Min(1d, ratio)) * 255d);
    }

    public PreviewUtil()
    {
    }
  }
}
