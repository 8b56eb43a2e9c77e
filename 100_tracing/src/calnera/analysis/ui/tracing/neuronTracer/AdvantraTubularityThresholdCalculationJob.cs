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
// using calnera.analysis.ui.wpf.dialogs; (no such namespace; nothing of it is used here)
// using calnera.ImageAbstraction.util; (no such namespace; nothing of it is used here)
using Image = calnera.ipl.Image;
using PixelSize = calnera.ipl.PixelSize;

namespace calnera.analysis.ui.tracing.neuronTracer
{
    class AdvantraTubularityThresholdCalculationJob : DocumentJob
    {
        private ViewerContext m_context;
        private ITracingOperation m_operation;
        private Bounds4D m_evaluationBounds;

        public double Threshold;

        public AdvantraTubularityThresholdCalculationJob(ViewerContext context,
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
            var stackViewModel = m_context?.getStackViewModel();
            if (stackViewModel == null)
                return JobResult.FAILURE;

            var baseExtent = Compatibility.FindExtent(((Operation)m_operation).Pipeline, stackViewModel.getDocument(),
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

                previewStorage =
                    StorageFactory.GetOrCreatePreviewVoxelStorage(channelPort, new[] {previewChannel.Channel});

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
                var gamma = m_operation.TubularitySensitivity;
                var sigmas = TracingUtil.CalculateSigmas(m_operation.LowerDiameter, m_operation.UpperDiameter, pixelSize);

                using (var deviceWrapper =
                    CudaManagement.IplWrapperFactory.CreateIplDeviceWrapper(
                        new IplDeviceWrapperOptions(evaluationMode: true)))
                {
                    // Sized for the channel read and the float tubularity; plane by plane, as the
                    // images below are made of single planes (TracingPreferences has no thread counts).
                    ProcessingProperties processingProperties = new ProcessingProperties(
                        previewChannel.Channel.PixelType, calnera.ImageAbstraction.PixelType.Float32);
                    var splitter = new RegionSplitter(toPreviewBounds.ToImageRegion(), processingProperties, 1, true);

                    monitor.BeginTask(splitter.SplitCount * 4);

                    // Get min and max
                    double minValue = Double.PositiveInfinity;
                    double maxValue = Double.NegativeInfinity;

                    RunPass(splitter, previewStorage, toPreviewBounds, previewChannel, gamma, sigmas, pixelSize,
                        deviceWrapper, monitor, data =>
                    {
                        foreach (var value in data.ToArray())
                        {
                            minValue = Math.Min(minValue, value);
                            maxValue = Math.Max(maxValue, value);
                        }
                    });

                    if (minValue == maxValue)
                        return JobResult.FAILURE;

                    if (monitor.IsCanceled)
                        return JobResult.CANCEL;

                    // Get Otzu threshold
                    long[] histogram = new long[256];
                    double toBinRange = 255 / (maxValue - minValue);

                    RunPass(splitter, previewStorage, toPreviewBounds, previewChannel, gamma, sigmas, pixelSize,
                        deviceWrapper, monitor, data =>
                        {
                            foreach (var value in data)
                            {
                                long binValue = (long)((value - minValue) * toBinRange);
                                histogram[binValue]++;
                            }
                        });

                    var 

                    threshold = Otzu(histogram) * .8;
                    Threshold = minValue + threshold / toBinRange;
                    return JobResult.SUCCESS;
                }
            }
            finally
            {
                previewStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            }
        }

        int Otzu(long[] histogram)
        {
            long total = 0;
            double sum = 0;
            for (int i = 0; i < histogram.Length; i++)
            {
                total += histogram[i];
                sum += histogram[i] * i;
            }

            long weightBackground = 0;
            long weightForeground = 0;
            double sumBackground = 0;
            double varMax = 0;
            int threshold = 0;
            
            for (int t = 0; t < histogram.Length; t++)
            {
                weightBackground += histogram[t];
                if (weightBackground == 0 || weightBackground == total)
                    continue;

                weightForeground = total - weightBackground;

                sumBackground += histogram[t] * t;
                var meanBackground = (double)sumBackground / weightBackground;
                var meanForeground = (double)(sum - sumBackground) / weightForeground;

                var between = weightBackground * weightForeground * (meanBackground - meanForeground) * (meanBackground - meanForeground);
                if (between >= varMax)
                {
                    varMax = between;
                    threshold = t;
                }
            }

            return threshold;
        }

        void RunPass(RegionSplitter splitter,
            VoxelStorage storage, 
            Bounds4D bounds,
            ChannelIdentifierWithComponent channel,
            double gamma, 
            double[] sigmas, 
            PixelSize pixelSize, 
            IplDeviceWrapper deviceWrapper, 
            IProgressMonitor monitor,
            Action<float[]> processData)
        {
            for (int i = 0; i < splitter.SplitCount; i++)
            {
                if (monitor.IsCanceled)
                    return;

                var region = splitter.GetSplit(i);
                var region5 = ImageRegion.Expand(region, 4);
                if (region5.Intersects(splitter.Region, out var currentOperationRegion))
                {
                    var rect = new Rectangle(currentOperationRegion.Left, currentOperationRegion.Top, currentOperationRegion.Width, region.Height);

                    using (var image = CreateImageFromVoxelStorage(deviceWrapper,
                               storage, rect, bounds.T1, bounds.Z1, channel))
                    {
                        if (monitor.IsCanceled)
                            break;
                        monitor.Worked();

                        using (var tubularity = deviceWrapper.DeviceInstance.Vesselness(image,
                                   0,
                                   gamma,
                                   sigmas,
                                   pixelSize,
                                   true))
                        {
                            // Read data
                            var data = tubularity.Read<float>(0);
                            processData(data);
                        }

                        monitor.Worked();
                    }
                }
                else
                {
                    monitor.Worked(2);
                }
            }
        }

        internal static Image CreateImageFromVoxelStorage(IplDeviceWrapper deviceWrapper, VoxelStorage storage, System.Drawing.Rectangle region, int t, int z, ChannelIdentifierWithComponent channel)
        {
            var pixelType = IplUtil.PixelTypeConversion(channel.Channel.PixelType.Info().ComponentType);
            Image image = new Image(deviceWrapper.DeviceInstance, pixelType, region.Width,
                region.Height, 1, 1);

            var rect = new Rectangle( region.Left - 0, region.Top - 0, region.Width, region.Height);

            using (var dataBuffer = ImageBuffer.CreateNative(channel.Channel.PixelType, rect.Width, rect.Height, 1, 1))
            {
                dataBuffer.Allocate();
                storage.ReadChannel(dataBuffer.DataPtr, (long)dataBuffer.BufferSize, rect, t, z,
                    channel.Channel, BorderHandlingMode.ZERO, null);

                if (channel.Channel.PixelType.Info() is ICompoundPixelTypeInformation cp)
                {
                    // Special case multicomponent data
                    // Extract component
                    using (ImageBuffer finalBuffer = ImageBuffer.CreateNative(
                               cp.ComponentType,
                               rect.Width, rect.Height, 1, 1))
                    {
                        finalBuffer.Allocate();
                        var bufferSize = region.Width * region.Height;
                        cp.ExtractComponent(dataBuffer.DataPtr, finalBuffer.DataPtr,
                            channel.Component, (long) bufferSize, 0);
                        image.WriteRaw(0, 0, 0, 0, rect.Width, rect.Height, 1, finalBuffer.DataPtr);
                    }

                }
                else
                {
                    image.WriteRaw(0, 0, 0, 0, rect.Width, rect.Height, 1, dataBuffer.DataPtr);
                }
            }
            return image;
        }
    }
}
