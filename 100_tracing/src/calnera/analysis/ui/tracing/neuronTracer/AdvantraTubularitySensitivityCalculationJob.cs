using System;
using System.Linq;
using calnera.analysis.tracing;
using calnera.analysis.tracing.neuronTracer;
using calnera.browser;
using calnera.browser.jobs;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
using calnera.ipl;
#if DATAPLOTS
// using calnera.storage.dataplots; (no such namespace; nothing of it is used here)
#else
// using calnera.ipl.dataplots; // a namespace this code base lacks; nothing of it is used
#endif
using calnera.analysis.core;
using calnera.analysis.preferences;
using calnera.analysis.preview;
using calnera.analysis.runner;
using calnera.analysis.imageEvaluation;
// using calnera.analysis.imageProcessing.tracing; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.classifier;
using System.Drawing;
using calnera.processing;
// using calnera.ipl.advanced; // a namespace this code base lacks; nothing of it is used
using calnera.processing.data;
using calnera.processing.execution;
using calnera.analysis.ui.preview;
using PixelSize = calnera.ipl.PixelSize;

namespace calnera.analysis.ui.tracing.neuronTracer
{
    class AdvantraTubularitySensitivityCalculationJob : DocumentJob
    {
        private ViewerContext m_context;
        private ITracingOperation m_operation;
        private Bounds4D m_evaluationBounds;

        public double Threshold;

        public AdvantraTubularitySensitivityCalculationJob(ViewerContext context,
            Operation operation,
            Bounds4D evaluationBounds)
            : base(context?.getDocument())
        {
            m_context = context;
            m_operation = operation as ITracingOperation;
            m_evaluationBounds = evaluationBounds;
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            ImageRegion currentOperationRegion;

            var stackViewModel = m_context?.getStackViewModel();
            if (stackViewModel == null)
                return JobResult.FAILURE;

            var baseExtent = Compatibility.FindExtent(((Operation)m_operation).Pipeline,
                stackViewModel.getDocument(),
                stackViewModel.getScope());
            if (baseExtent == null)
                return JobResult.FAILURE;

            VoxelStorage? previewStorage = null;
            try
            {
                // Create preview channel
                var channelPort = m_operation.ChannelPort;
                var channelIdentifier = StorageFactory.GetChannelIdentifier(channelPort, m_operation.Channel);
                if (channelIdentifier == null)
                    return JobResult.FAILURE;
                var previewChannel = new ChannelIdentifierWithComponent(channelIdentifier, m_operation.Channel.Component);

                previewStorage = StorageFactory.GetOrCreatePreviewVoxelStorage(channelPort, new[] {previewChannel});

                var toPreview_X = (double)previewStorage.Extent.CompleteBounds.SizeX / (double)baseExtent.CompleteBounds.SizeX;
                var toPreview_Y = (double)previewStorage.Extent.CompleteBounds.SizeY / (double)baseExtent.CompleteBounds.SizeY;
                var toPreview_Z = (double)previewStorage.Extent.CompleteBounds.SizeZ / (double)baseExtent.CompleteBounds.SizeZ;
                var toPreviewBounds = new Bounds4D(
                    (int)((m_evaluationBounds.X1 - baseExtent.CroppedBounds.X1) * toPreview_X + previewStorage.Extent.CroppedBounds.X1),
                    (int)((m_evaluationBounds.X2 - baseExtent.CroppedBounds.X1) * toPreview_X + previewStorage.Extent.CroppedBounds.X1),
                    (int)((m_evaluationBounds.Y1 - baseExtent.CroppedBounds.Y1) * toPreview_Y + previewStorage.Extent.CroppedBounds.Y1),
                    (int)((m_evaluationBounds.Y2 - baseExtent.CroppedBounds.Y1) * toPreview_Y + previewStorage.Extent.CroppedBounds.Y1),
                    (int)((m_evaluationBounds.Z1 - baseExtent.CroppedBounds.Z1) * toPreview_Z + previewStorage.Extent.CroppedBounds.Z1),
                    (int)((m_evaluationBounds.Z2 - baseExtent.CroppedBounds.Z1) * toPreview_Z + previewStorage.Extent.CroppedBounds.Z1),
                    m_evaluationBounds.T1 - baseExtent.CroppedBounds.T1 + previewStorage.Extent.CroppedBounds.T1,
                    m_evaluationBounds.T2 - baseExtent.CroppedBounds.T1 + previewStorage.Extent.CroppedBounds.T1);

                // Only use preview region with data
                if (!Bounds4D.Intersects(toPreviewBounds,
                    VoxelStorageUtil.GetUsableDataBoundsForChannel(previewStorage, previewChannel.Channel), 
                    out toPreviewBounds))
                    return JobResult.FAILURE;

                var thisPixelSize = previewStorage.GetPixelSize();
                var pixelSize = new PixelSize(thisPixelSize.X, thisPixelSize.Y, thisPixelSize.Z);
                var sigmas = TracingUtil.CalculateSigmas(m_operation.LowerDiameter, m_operation.UpperDiameter,
                    pixelSize).Select(x => x / thisPixelSize.Minimum).ToArray();

                using (var deviceWrapper =
                    CudaManagement.IplWrapperFactory.CreateIplDeviceWrapper(
                        new IplDeviceWrapperOptions(evaluationMode: true)))
                {
                    // Sized for the channel read and the float tubularity; plane by plane, as the
                    // images below are made of single planes (TracingPreferences has no thread counts).
                    ProcessingProperties processingProperties = new ProcessingProperties(
                        previewChannel.Channel.PixelType, calnera.ImageAbstraction.PixelType.Float32);
                    var splitter = new RegionSplitter(toPreviewBounds.ToImageRegion(), processingProperties, 1, true);

                    monitor.BeginTask(splitter.SplitCount * 2);
                    var threshold = new double[sigmas.Length];

                    // Calculate threshold
                    for (int i = 0; i < splitter.SplitCount; i++)
                    {
                        if (monitor.IsCanceled)
                            return JobResult.CANCEL;

                        var region = splitter.GetSplit(i);
                        var region5 = ImageRegion.Expand(region, 4);
                        if (region5.Intersects(splitter.Region, out currentOperationRegion))
                        {
                            var rect = new Rectangle(currentOperationRegion.Left, currentOperationRegion.Top,
                                currentOperationRegion.Width,
                                region.Height);

                            using (var image = AdvantraTubularityThresholdCalculationJob.CreateImageFromVoxelStorage(deviceWrapper,
                                previewStorage, rect, toPreviewBounds.T1, toPreviewBounds.Z1, previewChannel))
                            {
                                if (monitor.IsCanceled)
                                    return JobResult.CANCEL;
                                monitor.Worked();

                                var criteria = deviceWrapper.DeviceInstance.ComputeVesselnessParameters(image,
                                    0, 
                                    sigmas,
                                    null, false);

                                for (int j = 0; j < threshold.Length; j++)
                                {
                                    threshold[j] = Math.Max(criteria[j], threshold[j]);
                                }
                                
                                monitor.Worked();
                            }

                        }
                        else
                        {
                            monitor.Worked(2);
                        }
                    }

                    // Calculate mean of the best criteria
                    double sum = 0;
                    for (int i = 0; i < threshold.Length; i++)
                    {
                        sum += VesselnessHelper.GetUserGamma(sigmas[i], threshold[i], true);
                    }

                    Threshold = sum / sigmas.Length * TracingPreferences.AutoGammaModifier;
                    return JobResult.SUCCESS;
                }
            }
            finally
            {
                previewStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            }
        }
    }
}
