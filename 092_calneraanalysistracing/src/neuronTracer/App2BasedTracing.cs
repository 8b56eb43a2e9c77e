/*
 * Builds trace models from a 3D image tile by tile. PrepareRun creates the builder options from
 * settings and preferences. PrepareTimepoint fills in the intensity range from a histogram, which
 * is cached for previews, and rejects thresholds below a histogram quantile. GetOverlap sets the
 * tile overlap that RunCore needs. RunCore connects a producer task that loads each overlapped
 * tile with a consumer task that feeds it to an App2TraceModelBuilder, through a small bounded
 * queue. The builder then resolves trace models, which are pruned, length-filtered, rearranged and
 * optionally simplified or smoothed in parallel, with progress measured against a total fixed up
 * front.
 */
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.preview;
using calnera.analysis.preferences;
using calnera.ImageAbstraction;
using calnera.ipl;
// using calnera.ipl.extended.rayTracing; // a namespace this code base lacks; nothing of it is used
using calnera.processing;
using calnera.processing.data;
using calnera.processing.settings;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using PixelSize = calnera.ImageAbstraction.PixelSize;

namespace calnera.analysis.tracing.neuronTracer
{
    /// <summary>
    /// Calls share state and must come in order: PrepareRun creates m_options, GetOverlap sets
    /// m_overlap, PrepareTimepoint changes the intensity range in m_options, and RunCore reads all
    /// of them.
    /// </summary>
    internal class App2BasedTracing : ITracing
    {

        private TracingSettings m_settings;
        private App2BuilderOptions m_options;
        private Point3DF m_overlap;
        private ILogger m_logger;

        /// <summary>
        /// Progress units per tile for the core step: the producer reports one after loading a
        /// tile, and the builder reports the other m_app2Work - 1 in the consumer.
        /// </summary>
        private double m_app2Work = 2;
        /// <summary>
        /// Progress units per tile reserved for post-processing, counted only when
        /// PostProcessingRequired; RunCore later splits this budget evenly over the resolved
        /// traces.
        /// </summary>
        private double m_postProcessingWork = 0.2;

        public int TileLimit = 512;

        public App2BasedTracing(TracingSettings settings, ILogger logger)
        {
            m_settings = settings;
            m_logger = logger;
        }

        /// <summary>
        /// Builds a new array on every read; the order matters because RunCore writes tile previews
        /// into element 0, the thresholded layer.
        /// </summary>
        public virtual PreviewLayerDescription[] PreviewLayers
        {
            get
            {
                return new[]
                {
                    new PreviewLayerDescription()
                            { Id = "Foreground",
                              Name = "Thresholded Image",
                              Description = "highlights areas that will - according to the set threshold - belong to traces.",
                              AdditionalInformation = new ThresholdInformation() { LowerThreshold = (float)m_settings.LowerThreshold },
                              Type = PreviewLayerType.Thresholded,
                             },
                     new PreviewLayerDescription()
                            { Id = "Result",
                              Name = "Result",
                              Description = "shows the traces that are going to be created.",
                              Type = PreviewLayerType.Traces
                            }
                    };
            }
        }

        /// <summary>
        /// True when simplification or smoothing is enabled; it decides both the reserved
        /// post-processing work and whether the post-processing pass runs.
        /// </summary>
        private bool PostProcessingRequired => m_settings.MaxSimplificationError > 0 || m_settings.SmoothingIterations > 0;
        public void Clear()
        {
        }

        /// <summary>
        /// Must run before PrepareTimepoint and RunCore, which both read m_options; the 0 to 255
        /// intensity range set here is replaced by the histogram range in PrepareTimepoint.
        /// </summary>
        public void PrepareRun(IplPackage iplPackage)
        {
            m_options = new App2BuilderOptions()
            {
                LowerThreshold = m_settings.LowerThreshold,
                MinIntensity = 0,
                MaxIntensity = 255,
                AcceptBreaks = TracingPreferences.AcceptBreaks,
                MinLength = TracingPreferences.MinimumTreeSize,
                SRRatio = TracingPreferences.SRRatio,
                MaxNodeCoverageRatio = TracingPreferences.MaxNodeConverageRatio,
                SmoothStdDev = TracingPreferences.SmoothDev
            };            
        }

        /// <summary>
        /// Returns the same 4-voxel overlap on each axis whatever ps is, and stores it because
        /// RunCore expands every tile by m_overlap, so this must be called before RunCore.
        /// </summary>
        public Point3DF GetOverlap(PixelSize ps)
        {
            m_overlap = new Point3DF() { X = 4, Y = 4, Z = 4 };
            return m_overlap;
        }

        public double RunCoreWork()
        {
            return m_app2Work;
        }

        /// <summary>
        /// In a preview with a cache valid for this timepoint and channel, the cached histogram
        /// supplies the intensity range and quantile; otherwise a full histogram is computed and
        /// stored in cache only for previews.
        /// </summary>
        public OperationResult PrepareTimepoint(VoxelStorage voxelStorage, ChannelIdentifierWithComponent channel, int timepoint, bool isPreview, ref HistogramCache cache, IProgressMonitor monitor)
        {
            double threshold;
            if (isPreview && HistogramCache.IsValid(cache, timepoint,  channel))
            {
                m_options.MinIntensity = cache.MinIntensity;
                m_options.MaxIntensity = cache.MaxIntensity;
                threshold = HistogramThresholder.ComputeQuantile(TracingPreferences.ErrorThresholdPercentile, cache.Histogram, monitor);
            }
            else
            {
                monitor.Task = "Calculating Histogram (this is done prior to any tracing calculation and won't be repeated if channel and timepoint are unchanged.)";

                EvaluationRequest request = new EvaluationRequest(voxelStorage, channel.Channel, timepoint)
                {
                    EvaluatorId = ImageEvaluationIdentifiers.HistogramEvaluatorID,
                    Settings = new IProcessingSettings[] { ProcessingSettings.Empty },
                    EvaluationAmount = EvaluationScenario.Complete,
                    Component = channel.Component
                };
                // Takes the first histogram, or null if the evaluation returned nothing, which
                // becomes an error below unless the run was canceled.
                var histogram = ImageEvaluatorUtil.CalculateHistogram(request, monitor)?.FirstOrDefault();
                if (monitor.IsCanceled)
                    return OperationResult.Canceled();

                if (histogram is null)
                    return OperationResult.Error("Could not prepare frame.");

                m_options.MinIntensity = histogram.Minimum;
                m_options.MaxIntensity = histogram.Maximum;
                if (isPreview)
                    cache = new HistogramCache(timepoint, channel, histogram);
                threshold = HistogramThresholder.ComputeQuantile(TracingPreferences.ErrorThresholdPercentile, histogram, monitor);
            }

            // Rejects a lower threshold below the histogram quantile at ErrorThresholdPercentile;
            // e.g., with a quantile of 30 a LowerThreshold of 20 fails, while 30 or more passes.
            if (m_options.LowerThreshold < threshold)
                return OperationResult.Error("Threshold is far too low. The algorithm cannot be executed. \r\n" +
                    "Increase the threshold or use the auto compute tool to select an optimal threshold value based on the histogram or select the alternative method.");

            return OperationResult.Ok();
        }

        /// <summary>
        /// Expects PrepareRun, GetOverlap and PrepareTimepoint to have run. On success traceModels
        /// holds the kept traces and filteredTraceModels the ones removed for preview display; both
        /// are set to empty arrays first.
        /// </summary>
        public OperationResult RunCore(TracingInput input, calnera.analysis.imageProcessing.utils.RegionSplitter splitter, IplPackage iplPackage, EnvPackage envPackage, ISomaProvider somaProvider, ITracePublisher c, out TraceModel[] traceModels, out TraceModel[] filteredTraceModels, IProgressMonitor monitor)
        {
            // count steps, the progress bar is not optimal because of the producer consumer design:
            double postWork = 0.0;
            if (PostProcessingRequired)
            {
                postWork = splitter.SplitCount * m_postProcessingWork;
            }
            // Example: 10 tiles with post-processing give 10 * 2 + 10 * 0.2 = 22 units; without
            // it, 20.
            double totalTaskWork = splitter.SplitCount * RunCoreWork() + postWork;
            monitor.BeginTask(totalTaskWork);

            traceModels = new TraceModel[0];
            filteredTraceModels = new TraceModel[0];
            m_options.PixelSize = iplPackage.PixelSize;
            // Created here and disposed in the finally block, also when a task throws or the run
            // is canceled.
            App2TraceModelBuilder traceBuilder = new App2TraceModelBuilder(iplPackage.DeviceWrapper.DeviceInstance, m_options);
            try
            {
                if (somaProvider is not null)
                {
                    traceBuilder.SetSomaProvider(somaProvider);
                }

                if (TracingPreferences.ExportPerTileRawData)
                {
                    traceBuilder.EnableDebugExport();
                }

                // producer consumer setup
                var itemQueue = new BlockingCollection<WorkItem>(boundedCapacity: 4);

                // Producer: the queue holds at most 4 loaded tiles, so Add blocks while the
                // consumer is behind, which bounds how many tile images exist at once.
                Task producer = Task.Run(() =>
                {
                    try
                    {                     

                        m_logger.Info($"Threshold-based number of tiles: {splitter.SplitCount}");

                        for (var i = 0; i < splitter.SplitCount; i++)
                        {
                            if (monitor.IsCanceled)
                                return;

                            var region = splitter.GetSplit(i);
                            // Grows the tile by the overlap on every side, then clips it to the
                            // environment region; a tile that does not intersect gets no work item
                            // and no progress.
                            var regionWithOverlap = ImageRegion.Expand(region, (int)m_overlap.X, (int)m_overlap.Y, (int)m_overlap.Z);
                            ImageRegion roi = default;
                            if (envPackage.Region.Intersects(regionWithOverlap, out roi))
                            {
                                // Offset of the tile inside the loaded image; e.g., a tile
                                // starting at x = 100 with the clipped region starting at x = 96
                                // gives 4, while a tile at the image edge gets 0 because the
                                // overlap was clipped away.
                                Point3DF borderOffset = new Point3DF(region.Left - roi.Left, region.Top - roi.Top, region.Front - roi.Front);
                                var image = new Image(iplPackage.DeviceWrapper.DeviceInstance, iplPackage.PixelType, roi.Width, roi.Height, roi.Depth, 1, false);
                                // If loading or queuing fails, the image is disposed here because
                                // no work item took it over.
                                try
                                {
                                    TracingUtil.LoadImagedata(input.InputVoxelStorage, roi, envPackage.Channel, envPackage.Timepoint, image);
                                    // Locks the monitor shared with the consumer while reporting
                                    // the producer's one unit for this tile.
                                    lock (monitor)
                                    {
                                        monitor.Worked(1);
                                    }
                                    Trace.WriteLine($"App2: adding image {i} tile to queue: {region}");
                                    // With the token passed, a blocked Add throws
                                    // OperationCanceledException on cancel, which is caught below
                                    // and ends production quietly.
                                    itemQueue.Add(new WorkItem { Index = i, Image = image, Region = region, RegionWithBorder = roi, BorderOffset = borderOffset }, monitor.Token);
                                }
                                catch
                                {
                                    image.Dispose();
                                    throw;
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException) { }
                    catch (Exception ex)
                    {
                        AnalysisCore.LoggerFactory.CreateLogger<App2BasedTracing>().LogError(AnalysisEventIds.OperationsTracing_App2BasedTracingFailed, ex, "An unexpected error occur in the producer thread.");
                        // Rethrows after logging so the failure reaches Task.WaitAll.
                        throw;
                    }
                    finally
                    {
                        // Marks the queue complete on every exit path, so the consumer's take loop
                        // ends even when the producer stops early.
                        itemQueue.CompleteAdding();
                    }
                });

                // Consumer task
                Task consumer = Task.Run(() =>
                    {
                        // Consumer: processes tiles in queue order until the queue is complete and
                        // empty, or until the token cancels the wait.
                        try
                        {
                            while (true)
                            {
                                // With an infinite timeout, TryTake returns false only once adding
                                // is complete and the queue is empty; cancellation throws instead.
                                if (itemQueue.IsCompleted || !itemQueue.TryTake(out WorkItem item, Timeout.Infinite, monitor.Token))
                                    break;

                                // On cancel the tile just taken is disposed here, and any still
                                // queued are disposed after WaitAll.
                                if (monitor.IsCanceled)
                                {
                                    item.Image?.Dispose();
                                    return;
                                }

                                if (input.CalculatePreview)
                                {
                                    var bounds = new Bounds4D(item.Region.Left, item.Region.Right, item.Region.Top, item.Region.Bottom, item.Region.Front, item.Region.Back, envPackage.Timepoint, envPackage.Timepoint);
                                    // Writes the tile into the thresholded preview layer over the
                                    // tile's own bounds, with BorderOffset locating that region
                                    // inside the overlapped image.
                                    IPLProcessingPreviewUtils.WriteIntoPreviewBlock(input.PreviewResult, envPackage.Channel.Channel, PreviewLayers[0], bounds, envPackage.PixelType, item.Image, item.BorderOffset, monitor.Token);
                                }

                                try
                                {
                                    Trace.WriteLine($"App2: processing image tile {item.Index}: {item.Region}");
                                    // Passes the clipped region's origin so the builder can place
                                    // the overlapped tile image in image coordinates.
                                    traceBuilder.Add(
                                        item.RegionWithBorder.Left, item.RegionWithBorder.Top, item.RegionWithBorder.Front, item.Image,
                                        new ProgressMonitorProgress(monitor, m_app2Work - 1), monitor.Token);
                                }
                                catch (Exception ex)
                                {
                                    // An ArgumentException about an invalid threshold means no
                                    // trace was found in this tile and is only logged; other
                                    // exceptions from Add are not rethrown either, so the loop
                                    // moves on to the next tile.
                                    if (ex is ArgumentException && ex.Message.Contains("Invalid threshold"))
                                    {
                                        m_logger.Warn("Threshold is too low, no trace was found for the current tile.");
                                    }
                                }
                                finally
                                {
                                    //release memory right away instead of being held back in 'item'
                                    item.Image?.Dispose();
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // avoid writing exception in log level
                        }
                    }, monitor.Token);

                // start producer and consumer and wait until they are finished
                Task.WaitAll(producer, consumer);

                // Disposes tiles still left in the queue, e.g. when the consumer returned early on
                // cancel.
                foreach (var item in itemQueue)
                    item.Image?.Dispose();

                if (monitor.IsCanceled) return OperationResult.Canceled();

                // Outside previews the builder is asked to keep only traces with a cell body; in a
                // preview all traces are resolved and split below so the others can be shown.
                bool keepOnlyTracesWithCellBody = m_settings.KeepOnlyTracesWithCellBody && somaProvider != null && !input.CalculatePreview;

                traceModels = traceBuilder.Resolve(keepOnlyTracesWithCellBody, TracingPreferences.MinimumTreeSize, TracingPreferences.GroupingRadius, TracingPreferences.ResolvePixelSizeAware, TracingPreferences.RadiusModifier, null, monitor.Token);

                if (traceModels != null && traceModels.Length > 0)
                { 
                    m_logger.Info($"Threshold-based traceModels count: {traceModels.Length}");
                    ConcurrentBag<TraceModel> filteredModels = new();
                    // Preview split: traces with SomaIndex -1 go to filteredModels for display,
                    // and only soma-attached traces continue.
                    if (input.CalculatePreview && m_settings.KeepOnlyTracesWithCellBody && somaProvider is not null) // if show preview, only keep descendants of the soma
                    {
                        foreach (var model in traceModels.Where((model) => model.SomaIndex == -1))
                        {
                            filteredModels.Add(model);
                        }
                        traceModels = traceModels.Where((model) => model.SomaIndex > -1).ToArray();
                    }
                    // Leaves two processors free but never goes below one; e.g., 8 processors give
                    // 6, 2 give 1.
                    ParallelOptions opts = new()
                    {
                        MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 2)
                    };
                    m_logger.Info($"Threshold-based max degree of parallelism: {opts.MaxDegreeOfParallelism}");

                    double vtraceRadiusFactor = TracingPreferences.VTraceRadiusFactor;

                    // Traces are processed independently in parallel, which is why filteredModels
                    // is a ConcurrentBag.
                    Parallel.ForEach(traceModels, opts, traceModel =>
                    {                        
                        traceModel.RemoveMedusaHairs(iplPackage.PixelSize, monitor.Token);

                        // In a preview the length filter also returns a separate model, which
                        // joins filteredModels when not null.
                        if (input.CalculatePreview)
                        {
                            TraceModel filteredModel;
                            TracingUtil.FilterByLength(traceModel, out filteredModel, iplPackage.PixelSize, m_settings.MinLength, monitor.Token);
                            if (filteredModel is not null)
                                filteredModels.Add(filteredModel);
                        }
                        else
                            TracingUtil.FilterByLength(traceModel, iplPackage.PixelSize, m_settings.MinLength, monitor.Token);

                        TracingUtil.RearrangeIfLinear(traceModel, vtraceRadiusFactor);
                    });

                    m_logger.Info($"Threshold-based filter by length - trace model count: {traceModels.Length}");

                    // // // FINAL SIMPLIFICATION: (if SKIP 0 => no simplification/postprocessing):
                    m_logger.Info($"Threshold-based applies postprocessing: {PostProcessingRequired}");
                    if (PostProcessingRequired)
                    {
                        // Spreads the reserved post-processing work over the traces; e.g., 10
                        // tiles reserve 2 units, so 5 traces get 0.4 each.
                        double postProcessWorkPerTrace = postWork / traceModels.Length;
                        Parallel.ForEach(traceModels, opts, traceModel =>
                        {
                            if (monitor.IsCanceled)
                                return;

                            // Simplify also receives the smoothing iterations, so Smooth runs
                            // alone only when simplification is off and smoothing is on.
                            if (m_settings.MaxSimplificationError > 0)
                                traceModel.Simplify(iplPackage.PixelSize, m_settings.SmoothingIterations, m_settings.MaxSimplificationError, new ProgressMonitorProgress(monitor, postProcessWorkPerTrace), monitor.Token);
                            else
                                traceModel.Smooth(iplPackage.PixelSize, m_settings.SmoothingIterations, new ProgressMonitorProgress(monitor, postProcessWorkPerTrace), monitor.Token);
                        });
                    }
                    
                    filteredTraceModels = filteredModels.ToArray();
                    m_logger.Info($"Threshold-based after postprocessing - trace model count: {traceModels.Length}");
                    m_logger.Info($"Threshold-based filtered trace model count: {filteredTraceModels.Length}");
                }

                // A cancel during resolving or post-processing still reports Canceled, even though
                // traceModels has already been assigned.
                if (monitor.IsCanceled)
                    return OperationResult.Canceled();

                monitor.Done();
            }
            finally
            {
                traceBuilder?.Dispose();
            }
            return OperationResult.Ok();
        }
    }
}
