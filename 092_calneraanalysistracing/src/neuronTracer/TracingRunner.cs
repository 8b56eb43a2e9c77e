/*
 * Sets up the coordinate mapping from input voxels to output traces, splits the working region
 * into processing tiles, and drives the chosen tracing algorithm one timepoint at a time.
 * PrepareRun must be called before Run, because Run uses the algorithm that PrepareRun stores in
 * m_tracingAlg. For each timepoint, Run opens frames on the publishers, prepares the algorithm,
 * optionally loads somas, runs the core tracing, turns the resulting trace models into colored
 * trace objects and hands them to the publisher. The frames are closed in a finally block. The
 * device wrapper created for the run is disposed when the loop ends or exits early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
// using calnera.analysis.exceptions; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.imageEvaluation;
using calnera.analysis.preferences;
using calnera.processing.execution;
using calnera.analysis.imageProcessing.utils;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.objectstore;
using Bounds4D = calnera.analysis.core.Bounds4D;
using Extent = calnera.analysis.core.Extent;
using Point3DF = calnera.analysis.core.Point3DF;
using calnera.analysis.classifier;
using Microsoft.Extensions.Logging;

namespace calnera.analysis.tracing.neuronTracer
{
    /// <summary>
    /// TracingRunner prepare and run the tracing.
    /// </summary>
    internal class TracingRunner
    {
        /// <summary>
        /// Assigned only by PrepareRun; Run dereferences it without a null check, so Run must not
        /// be called before PrepareRun.
        /// </summary>
        private ITracing m_tracingAlg;
        private TracingSettings m_settings;
        private ILogger m_logger;

        /// <summary>
        /// Passed unchanged to ProcessingProperties as the maximum voxel size value for the region
        /// splitter.
        /// </summary>
        private int m_maximumVoxelSizeDuringProcessing = 4; // 1 ubyte padding.
        /// <summary>
        /// Base per-voxel byte budget; Run adds the source type size multiplied by the IPL bytes
        /// per pixel on top of it.
        /// </summary>
        private int m_overallVoxelSizeDuringProcessing = 16;

        /// <summary>
        /// Tracing.
        /// </summary>
        /// <param name="settings">Tracing settings.</param>
        public TracingRunner(TracingSettings settings, ILogger logger)
        {
            m_settings = settings;
            m_logger = logger;
        }

        /// <summary>
        /// Prepare the tracing run.
        /// </summary>
        /// <param name="tracing">The tracing algorithm.</param>
        internal void PrepareRun(out ITracing tracing)
        {
            // Any method other than Advantra, including values not listed, falls back to App2. The
            // instance is both kept in the field for Run and handed back through the out
            // parameter.
            switch (m_settings.TracingMethod)
            {
                case TracingMethods.App2:
                    m_tracingAlg = tracing = new App2BasedTracing(m_settings, m_logger);
                    break;
                case TracingMethods.Advantra:
                    m_tracingAlg = tracing = new AdvantraBasedTracing(m_settings, m_logger);
                    break;
                default:
                    m_tracingAlg = tracing = new App2BasedTracing(m_settings, m_logger);
                    break;
            }
        }

        /// <summary>
        /// Run the tracing.
        /// </summary>
        /// <param name="input">Input for tracing.</param>
        /// <param name="publisher">Publisher used for publishing traces.</param>
        /// <param name="monitor">Progress monitor to monitor the progress.</param>
        /// <returns>Returns an operation result after execution.</returns>
        public OperationResult Run(TracingInput input, ColorSettings colorSettings, ITracePublisher publisher, ITracePublisher seedPublisher, ref HistogramCache cache, IProgressMonitor monitor)
        {
            var iplPackage = new IplPackage();
            var envPackage = new EnvPackage();
            // The same cropped working bounds are kept twice: as an image region for the splitter
            // and as Bounds4D for the timepoint range and work estimate.
            envPackage.Region = input.WorkingExtent.CroppedBounds.ToImageRegion();
            var region = input.WorkingExtent.CroppedBounds;

            // Only the first input channel is traced; an empty channel list makes this index
            // throw.
            envPackage.Channel = input.InputChannels[0];

            // Both storages are cast to Storage, so any other implementation throws
            // InvalidCastException here.
            var inputVoxelExtent = ((Storage)input.InputVoxelStorage).Extent;
            var outputTraceExtent = ((Storage)input.OutputObjectStorage).Extent;

            var outputPixelSize = outputTraceExtent.PixelSize;
            envPackage.SourceOffset = new Point3DF(inputVoxelExtent.CroppedBounds.X1, inputVoxelExtent.CroppedBounds.Y1, inputVoxelExtent.CroppedBounds.Z1);
            // Per-axis ratio of complete output size to complete input size; for example, an
            // output 512 wide over an input 1024 wide gives 0.5 in X.
            envPackage.SourceToTargetScaling = new Point3DF((double)outputTraceExtent.CompleteBounds.SizeX / inputVoxelExtent.CompleteBounds.SizeX,
                                                            (double)outputTraceExtent.CompleteBounds.SizeY / inputVoxelExtent.CompleteBounds.SizeY,
                                                            (double)outputTraceExtent.CompleteBounds.SizeZ / inputVoxelExtent.CompleteBounds.SizeZ);
            envPackage.TargetOffset = new Point3DF(outputTraceExtent.CroppedBounds.X1, outputTraceExtent.CroppedBounds.Y1, outputTraceExtent.CroppedBounds.Z1);
            // Offset of the input crop relative to the working crop; for example, input X1 100 and
            // working X1 40 give 60.
            envPackage.SeedSourceOffset = new Point3DF(inputVoxelExtent.CroppedBounds.X1 - input.WorkingExtent.CroppedBounds.X1,
                                                       inputVoxelExtent.CroppedBounds.Y1 - input.WorkingExtent.CroppedBounds.Y1,
                                                       inputVoxelExtent.CroppedBounds.Z1 - input.WorkingExtent.CroppedBounds.Z1);
            /* For correct trace radius for anisotropic data */
            envPackage.RadiusCorrectionFactor = inputVoxelExtent.PixelSize.Minimum / inputVoxelExtent.PixelSize.X;
            envPackage.PixelType = inputVoxelExtent.PixelType.Info().ComponentType;
            iplPackage.PixelType = IplUtil.PixelTypeConversion(envPackage.PixelType);
            iplPackage.PixelSize = new calnera.ipl.PixelSize(inputVoxelExtent.PixelSize.X, inputVoxelExtent.PixelSize.Y, inputVoxelExtent.PixelSize.Z);

            // The algorithm derives its overlap from the physical pixel size; the int casts
            // further down drop any fraction, so 3.7 becomes 3.
            var overlap = m_tracingAlg.GetOverlap(inputVoxelExtent.PixelSize);

            // A region one slice deep gets no Z overlap when split.
            var overlapUsed3D = envPackage.Region.Depth != 1;

            // Hands the IPL package to the algorithm before the device wrapper is created and
            // attached to it further down.
            m_tracingAlg.PrepareRun(iplPackage);

            // we use always 8-Bit data, because of the SN and neuron app
            int sourceTypeSize = (m_settings.TracingMethod == TracingMethods.App2) ? 4 : 1;
            int usedBpp = IplUtil.BytesPerPixel(iplPackage.PixelType);

            // add 1.0 voxel padding for the ipl because of the spatial filter
            var voxelSizeDuringProcessing = m_overallVoxelSizeDuringProcessing + sourceTypeSize * usedBpp /* pixel padding (rounded to 32 bit (= uint) */;
            // Worked example with one byte per pixel: App2 gives 16 + 4 * 1 = 20 and Advantra
            // gives 16 + 1 * 1 = 17.
            var processingProperties = new ProcessingProperties((int)overlap.X, (int)overlap.Y, (int)overlap.Z, m_maximumVoxelSizeDuringProcessing, voxelSizeDuringProcessing);
            var regionSplitter = new RegionSplitter(envPackage.Region, processingProperties, 1, overlapUsed3D);

            // Of the three results only sampleSize is used, to weight App2's timepoint preparation
            // in the progress.
            EvaluationRequest.DetermineEvaluationSettings(inputVoxelExtent, EvaluationScenario.Medium, out long sampleSize, out int numUsedChannels, out EvaluationIntensityMode intensityMode);

            // Each timepoint is weighted as one unit for blur, one more unit, plus the algorithm's
            // own core work; with RunCoreWork 3 and four timepoints the task begins with 20 units.
            var workPerVoxel = (1/*blur*/ + 1 + m_tracingAlg.RunCoreWork());
            var workPerTimepoint = region.SizeT * workPerVoxel;
            // For App2 the preparation share scales workPerVoxel by the sample size relative to
            // the cropped volume; Advantra gets zero weight for this step.
            var workPerParentPixel = ((m_settings.TracingMethod == TracingMethods.App2) ? (workPerVoxel * sampleSize) / inputVoxelExtent.CroppedBounds.Volume : 0);
            monitor.BeginTask(workPerTimepoint);
            monitor.SetWorkDone(0.1);
            // Created before the outer try so that its finally can dispose it on every exit path,
            // including early returns.
            var deviceWrapper = iplPackage.DeviceWrapper = calnera.cudaManagement.CudaManagement.IplWrapperFactory.CreateIplDeviceWrapper(new IplDeviceWrapperOptions());
            try
            {
                m_logger.Info("Requesed IPL device: " + deviceWrapper.DeviceType);

                // Inclusive range from T1 to T2 of the working region.
                for (int t = region.T1; t <= region.T2; t++)
                {
                    m_logger.Info("Timepoint: " + t);
                    envPackage.Timepoint = t;
                    // Maps the input timepoint onto the output storage; for example, t 5 with
                    // output T1 0 and input T1 2 gives 3.
                    int timepoint = t + outputTraceExtent.CroppedBounds.T1 - inputVoxelExtent.CroppedBounds.T1;
                    try
                    {
                        // Frames are opened inside the inner try, so the finally closes them on
                        // every iteration, including early returns and continue.
                        publisher.BeginFrame(input.OutputObjectStorage, timepoint, new NullProgressMonitor(monitor.Token));

                        if (seedPublisher != null)
                            seedPublisher.BeginFrame(input.OutputObjectStorage, timepoint, new NullProgressMonitor(monitor.Token));

                        var spm = new SubProgressMonitor(monitor, workPerParentPixel, SubProgressMonitorStyles.None);
                        // The histogram cache is passed by ref and may be replaced; an error
                        // result is returned after the finally has closed the frames.
                        OperationResult prepareResult = m_tracingAlg.PrepareTimepoint(input.InputVoxelStorage, envPackage.Channel, t, input.CalculatePreview, ref cache, spm);
                        spm.Done();

                        if (prepareResult.IsError)
                            return prepareResult;

                        if (input.CalculatePreview)
                        {
                            // In preview mode the progress is reset and the task label is changed
                            // before tracing.
                            monitor.SetWorkDone(0.0);
                            monitor.Task = "Calculating Preview";
                        }

                        List<calnera.objectstore.StorageObject> outputOject = new();
                        List<calnera.objectstore.StorageObject> outputSeed = new();

                        ISomaProvider somaProvider = null;

                        // Somas are read only when an input object storage exists; a provider with
                        // zero somas is treated as no provider.
                        if (input.InputObjectStorage != null)
                        {
                            try
                            {
                                somaProvider = new SomaProviderImpl(input, t, monitor.Token);
                                m_logger.Info($"Soma provider count: {somaProvider.Count}");

                                if (somaProvider.Count == 0)
                                    somaProvider = null;
                            }
                            catch (OperationCanceledException)
                            {
                                return OperationResult.Canceled();
                            }

                            // Outside preview, a timepoint with object storage but no somas is
                            // skipped without tracing; its frames are still closed by the finally.
                            if (!input.CalculatePreview && somaProvider == null)
                                continue;
                        }

                        if (monitor.IsCanceled)
                            return OperationResult.Canceled();

                        // The seed publisher is passed into the core run, and the sub-monitor's
                        // share equals the algorithm's core work units.
                        OperationResult opRes = m_tracingAlg.RunCore(input, regionSplitter, iplPackage, envPackage, somaProvider, seedPublisher, out TraceModel[] traceModels, out TraceModel[] traceModelsSeeds, new SubProgressMonitor(monitor, m_tracingAlg.RunCoreWork()));

                        if (opRes.IsError)
                            return opRes;

                        if (monitor.IsCanceled)
                            return OperationResult.Canceled();

                        // A single fixed color is used unless the color mode is RANDOM, which
                        // replaces it per object below.
                        var colorArgb = colorSettings.Color.ToArgb();

                        // Each model can yield several trace objects; each object gets the output
                        // timepoint as both T1 and T2 and the same color on its trace layout.
                        foreach (TraceObject traceObject in traceModels.SelectMany(traceModel => TraceModelToTraceObjectConverter.ConvertToTraceObject(traceModel, envPackage.SourceOffset, envPackage.SourceToTargetScaling, envPackage.TargetOffset, envPackage.RadiusCorrectionFactor, outputPixelSize, somaProvider)))
                        {
                            traceObject.Bounds.T1 = traceObject.Bounds.T2 = timepoint;
                            if (colorSettings.ColorMode == ColorMode.RANDOM)
                                colorArgb = ObjectColor.GetColor(outputOject.Count);
                            traceObject.Color = colorArgb;
                            TracingUtil.UpdateTraceColor(traceObject.Layout.Trace, colorArgb);
                            outputOject.Add(traceObject);
                        }

                        // Seed models go through the same conversion and coloring, but the
                        // resulting objects are collected in the separate seed list.
                        foreach (TraceObject traceObject in traceModelsSeeds.SelectMany(traceModel => TraceModelToTraceObjectConverter.ConvertToTraceObject(traceModel, envPackage.SourceOffset, envPackage.SourceToTargetScaling, envPackage.TargetOffset, envPackage.RadiusCorrectionFactor, outputPixelSize, somaProvider)))
                        {
                            traceObject.Bounds.T1 = traceObject.Bounds.T2 = timepoint;
                            if (colorSettings.ColorMode == ColorMode.RANDOM)
                                colorArgb = ObjectColor.GetColor(outputOject.Count);
                            traceObject.Color = colorArgb;
                            TracingUtil.UpdateTraceColor(traceObject.Layout.Trace, colorArgb);
                            outputSeed.Add(traceObject);
                        }

                        // One unit for the conversion step; the publisher below receives one more
                        // unit through its sub-monitor.
                        monitor.Worked(1.0);

                        if (monitor.IsCanceled)
                            return OperationResult.Canceled();

                        publisher.Process(outputOject, outputSeed, input.OutputObjectStorage, new SubProgressMonitor(monitor, 1.0));

                        if (monitor.IsCanceled)
                            return OperationResult.Canceled();
                    }
                    catch (OperationCanceledException)
                    {
                        return OperationResult.Canceled();
                    }
                    catch (AggregateException e)
                    {
                        // Treated as cancellation only when every inner exception is a
                        // cancellation; any other mix is rethrown unchanged.
                        if (e.InnerExceptions.All(e => e is OperationCanceledException))
                            return OperationResult.Canceled();
                        throw;
                    }
                    finally
                    {
                        publisher.FinishFrame(input.OutputObjectStorage, timepoint, new NullProgressMonitor(monitor));
                        if (seedPublisher != null)
                            seedPublisher.FinishFrame(input.OutputObjectStorage, timepoint, new NullProgressMonitor(monitor.Token));
                    }
                }
            }
            finally
            {
                // Disposal happens after the timepoint loop finishes, whether it completed or
                // returned early.
                if (deviceWrapper != null)
                    deviceWrapper.Dispose();
            }

            // Reached only when every timepoint has been processed; the early returns above skip
            // it.
            monitor.Done();

            return OperationResult.Ok();
        }
    }
}
