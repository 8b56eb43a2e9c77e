/*
 * Declares what a neurite tracing engine offers and the enum that picks one. There are members to
 * prepare a run from an IplPackage, to prepare one timepoint of a voxel channel with a
 * HistogramCache passed by ref, and to run the core step. The core step returns trace models and
 * filtered trace models through out parameters and gets an ITracePublisher for seeds.
 */
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.ipl;
using PixelSize = calnera.ImageAbstraction.PixelSize;
using calnera.analysis.preview;

namespace calnera.analysis.tracing.neuronTracer
{
    public interface ITracing
    {
        public void PrepareRun(IplPackage iplPackage);

        public Point3DF GetOverlap(PixelSize ps);

        public OperationResult PrepareTimepoint(VoxelStorage voxelStorage, ChannelIdentifierWithComponent channel, int timepoint, bool isPreview, ref HistogramCache cache, IProgressMonitor monitor);

        public OperationResult RunCore(TracingInput input, calnera.analysis.imageProcessing.utils.RegionSplitter splitter, IplPackage iplPackage, EnvPackage envPackage, calnera.ipl.ISomaProvider somaProvider, ITracePublisher seedPublisher, out ipl.TraceModel[] traceModels, out TraceModel[] filteredTraceModels, IProgressMonitor monitor);

        public double RunCoreWork();

        public PreviewLayerDescription[] PreviewLayers { get; }

        public void Clear();
    }

    public enum TracingMethods
    {
        App2,
        Advantra,
        // The names the tracing settings (100) give the two methods.
        ThresholdBasedReconstructor = App2,
        /// <summary>
        /// Each alias has the same value as its counterpart, so a setting read under either name
        /// compares equal to App2 or Advantra in the checks TracingSegmenter makes.
        /// </summary>
        ProbabilisticReconstructor = Advantra
    }
}
