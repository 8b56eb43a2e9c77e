/*
 * Traces neurites tile by tile with an AdvantraTraceModelBuilder. RunCore walks the tiles of a
 * RegionSplitter and loads each tile with an overlap border onto the device. RunVesselness then
 * splits that tile again to compute the tubularity map and gather seeds. The seeds of each tile
 * are filtered by correlation and added to one shared builder, which resolves the trace models
 * after all tiles are in; the models are then length-filtered, rearranged and optionally
 * simplified or smoothed in parallel. GetOverlap and PrepareRun must run before RunCore, because
 * they set the overlap, sigmas and builder options it reads.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preview;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.processing.data;
using calnera.processing.execution;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static calnera.analysis.tracing.TracingUtil;
using PixelSize = calnera.ImageAbstraction.PixelSize;

namespace calnera.analysis.tracing.neuronTracer
{
    internal class AdvantraBasedTracing : ITracing
    {
        TracingSettings m_settings;
        double[] m_sigmas;
        AdvantraOptions m_options;
        /// <summary>
        /// Overlap in voxels per axis, set only by GetOverlap; RunCore and RunVesselness use it to
        /// widen tiles and sub-regions, so GetOverlap must be called first.
        /// </summary>
        Point3DF m_overlap;
        /// <summary>
        /// These limits go into the ProcessingProperties in RunVesselness and decide how finely
        /// each bordered tile is split again.
        /// </summary>
        private int m_maximumVoxelSizeDuringProcessing = 4;
        private int m_overallVoxelSizeDuringProcessing = 16;
        private int m_overallVoxelSizeDuringTubularity = 48;
        ILogger m_logger;

        /// <summary>
        /// Relative progress weights per tile; find-seeds is counted twice (gathering in
        /// RunVesselness, then FilterSeeds in RunCore), and post-processing adds one unit per tile
        /// when PostProcessingRequired.
        /// </summary>
        private double m_vesselnessWork = 5;
        private double m_findSeedsWork = 2;
        private double m_tracingWork = 5;
        private double m_postProcessingWork = 1;



        public AdvantraBasedTracing(TracingSettings settings, ILogger logger)
        {
            m_settings = settings;
            m_logger = logger;
        }

        /// <summary>
        /// True when either simplification or smoothing is requested; it gates both the extra
        /// progress work and the parallel post-processing pass in RunCore.
        /// </summary>
        bool PostProcessingRequired
        {
            get
            {
                return m_settings.MaxSimplificationError > 0 || m_settings.SmoothingIterations > 0;
            }
        }

        /// <summary>
        /// Converts the largest diameter into a border width in voxels per axis, e.g. UpperDiameter
        /// 2 gives 2*3+0.5 = 6.5, so pixel size 0.5 in X yields 13 voxels and pixel size 2 in Z
        /// yields ceil(3.25) = 4; the result is also stored in m_overlap.
        /// </summary>
        public Point3DF GetOverlap(PixelSize ps)
        {
            // upper diameter might be measured in xyz so find max diameter
            double maxDiameter = m_settings.UpperDiameter * 3 + 0.5;

            this.m_overlap = new Point3DF(
                (int)Math.Ceiling(maxDiameter / ps.X),
                (int)Math.Ceiling(maxDiameter / ps.Y),
                (int)Math.Ceiling(maxDiameter / ps.Z));

            return m_overlap;

        }

        /// <summary>
        /// Derives the sigmas from the diameter range and pixel size and builds the builder
        /// options; RunCore reads both, so this must run first.
        /// </summary>
        public void PrepareRun(IplPackage iplPackage)
        {
            m_sigmas = TracingUtil.CalculateSigmas(m_settings.LowerDiameter, m_settings.UpperDiameter, iplPackage.PixelSize);

            // The builder gets half the configured correlation threshold, while RunCore later
            // applies the full value in FilterSeeds, e.g. a setting of 0.6 gives 0.3 here and 0.6
            // there.
            m_options = new calnera.ipl.AdvantraOptions
            {
                Sigmas = m_sigmas,
                CorrelationThreshold = 0.5 * m_settings.CorrelationThreshold, //CorrelationThreshold prefilters seeds and removes seeds with an extremely low correlation value
                PixelSize = iplPackage.PixelSize,
                PredictSteps = TracingPreferences.PredictionStep,
                ParticleCount = TracingPreferences.NumParticles,
                IterationCount = TracingPreferences.NumIterations,
                MaxNodeCoverage = TracingPreferences.MaxNodeCoverage,
                Kc = 20,
                CoverNeighbors = TracingPreferences.CoverNeighbors,
                ThreadCount = 0
            };

        }

        /// <summary>
        /// Progress units per tile without post-processing: 5 + 2*2 + 5 = 14 with the default
        /// weights.
        /// </summary>
        public double RunCoreWork()
        {
            return m_vesselnessWork + 2 * m_findSeedsWork + m_tracingWork;
        }

        /// <summary>
        /// Any cancel or vesselness error inside the tile loop returns early with both output
        /// arrays still empty, because they are only assigned after Resolve.
        /// </summary>
        public OperationResult RunCore(TracingInput input, RegionSplitter splitter, IplPackage iplPackage, EnvPackage envPackage, ISomaProvider somaProvider, ITracePublisher seedPublisher, out TraceModel[] traceModels, out TraceModel[] filteredTraceModels, IProgressMonitor monitor)
        {
            double postProcessingWork = 0;
            if (PostProcessingRequired)
            {
                postProcessingWork = splitter.SplitCount * m_postProcessingWork;
            }

            // Total work, e.g. 3 tiles with post-processing: 14*3 + 3*1 = 45 units.
            monitor.BeginTask(RunCoreWork() * splitter.SplitCount + postProcessingWork);
            long totalSeeds = 0;

            // Empty arrays rather than null, so every early return still hands back valid arrays.
            traceModels = new TraceModel[0];
            filteredTraceModels = new TraceModel[0];

            Storage outputStorage = input.OutputObjectStorage;
            Extent outputExtent = outputStorage.Extent;

            // A region one plane deep sets planewise, which is passed to the splitter and to every
            // device step below.
            bool planewise = envPackage.Region.Depth == 1;

            // One builder collects the seeds of all tiles; it is resolved only after the loop and
            // disposed when the using block ends, on every return path inside it.
            using (AdvantraTraceModelBuilder builder = new AdvantraTraceModelBuilder(iplPackage.DeviceWrapper.DeviceInstance, m_options))
            {
                if (somaProvider != null)
                {
                    builder.SetSomaProvider(somaProvider);
                }

                if (TracingPreferences.ExportPerTileRawData)
                {
                    builder.EnableDebugExport();
                }

                Log4NetCompatibility.Info(this.m_logger, $"Probablity-based number of tiles: {splitter.SplitCount}");

                for (int i = 0; i < splitter.SplitCount; ++i)
                {
                    envPackage.Tile = splitter.GetSplit(i);

                    // Determine the extended bounds of the tile including its borders. We solely use the extended
                    // bounds of the tile when determining the vesselness, gathering the seeds and find the tracing.
                    // Using the 'RelationOperator.IntersectsOrContains' means that we use a broader range here.
                    ImageRegion expandedTile = ImageRegion.Expand(envPackage.Tile, (int)m_overlap.X, (int)m_overlap.Y, (int)m_overlap.Z);
                    // The expanded tile is clipped against the whole region, and a tile with no
                    // intersection is skipped; e.g. a tile starting at x=100 with an overlap of 13
                    // gets a bordered start of 87 and a border offset of 13, while a tile at x=0
                    // is clipped to 0 and gets an offset of 0.
                    if (envPackage.Region.Intersects(expandedTile, out envPackage.TileWBorders))
                    {
                        // This offset is used when writing the preview.
                        // Difference between the left/top/front of the tile and the expanded tile = this.tileBorderOffset
                        envPackage.TileBorderOffset = new Point3DF(envPackage.Tile.Left - envPackage.TileWBorders.Left, envPackage.Tile.Top - envPackage.TileWBorders.Top, envPackage.Tile.Front - envPackage.TileWBorders.Front);

                        // The device image spans the bordered tile and is also stored in
                        // iplPackage.Image, which RunVesselness and FilterSeeds read; the finally
                        // block disposes it even on an early return.
                        Image image = iplPackage.Image =
                            new Image(iplPackage.DeviceWrapper.DeviceInstance, iplPackage.PixelType, envPackage.TileWBorders.Width, envPackage.TileWBorders.Height, envPackage.TileWBorders.Depth, 1, false);

                        try
                        {
                            TracingUtil.LoadImagedata(input.InputVoxelStorage, envPackage.TileWBorders, envPackage.Channel, envPackage.Timepoint, iplPackage.Image);

                            if (monitor.IsCanceled)
                            {
                                return OperationResult.Canceled();
                            }

                            // Seeds come back with positions relative to the bordered tile,
                            // gathered from all of its sub-regions.
                            OperationResult result = RunVesselness(input, envPackage, iplPackage, m_sigmas, planewise, out Seed[] filteredSeedsPerTile, monitor);

                            if (monitor.IsCanceled)
                            {
                                return OperationResult.Canceled();
                            }

                            if (result.IsError)
                            {
                                return OperationResult.Error(result.Message);
                            }

                            // A tile without seeds adds nothing to the builder and reports neither
                            // the second find-seeds share nor any tracing progress.
                            if (filteredSeedsPerTile != null && filteredSeedsPerTile.Length > 0)
                            {

                                Log4NetCompatibility.Info(this.m_logger, $"Probablity-based vesselness number of seeds per tile: {filteredSeedsPerTile.Length}");

                                using (Buffer<Seed> seedBuffer = new Buffer<Seed>(iplPackage.DeviceWrapper.DeviceInstance, filteredSeedsPerTile.Length, false))
                                {
                                    seedBuffer.Write(filteredSeedsPerTile);

                                    // Second, stricter pass using the full correlation threshold
                                    // against the loaded tile image.
                                    using (Buffer<Seed> filteredSeeds = iplPackage.DeviceWrapper.DeviceInstance.FilterSeeds(seedBuffer, iplPackage.Image, 0, m_settings.CorrelationThreshold, m_sigmas, iplPackage.PixelSize, planewise))
                                    {
                                        // Second find-seeds share, matching the factor 2 in
                                        // RunCoreWork.
                                        monitor.Worked(m_findSeedsWork);

                                        if (monitor.IsCanceled)
                                        {
                                            return OperationResult.Canceled();
                                        }


                                        if (filteredSeeds != null && filteredSeeds.Size > 0)
                                        {
                                            Log4NetCompatibility.Info(this.m_logger, $"Probablity-based filtered seeds per tile: {filteredSeeds.Size}");

                                            if (input.CalculatePreview)
                                            {
                                                // Seeds are read back to the host only when a
                                                // preview is requested.
                                                Seed[] seeds = filteredSeeds.Read();

                                                // Again world coords
                                                IPLProcessingPreviewUtils.WriteSeedsIntoPreviewBlock(input, seedPublisher, outputExtent, envPackage.SourceToTargetScaling, envPackage.SeedSourceOffset, envPackage.TargetOffset, seeds, 0.0f, envPackage.RadiusCorrectionFactor, monitor.Token);
                                            }

                                            // The bordered tile's origin is passed along with the
                                            // seeds, whose positions are relative to that tile;
                                            // tracing progress for this tile is reported through
                                            // its own m_tracingWork share.
                                            builder.Add(envPackage.TileWBorders.Left, envPackage.TileWBorders.Top, envPackage.TileWBorders.Front, iplPackage.Image, filteredSeeds, new ProgressMonitorProgress(monitor, this.m_tracingWork), monitor.Token);
                                            totalSeeds += filteredSeeds.Size;
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (image != null)
                            {
                                image.Dispose();
                            }
                        }
                    }
                }

                Log4NetCompatibility.Info(this.m_logger, $"Probablity-based overall number of filtered seeds: {totalSeeds}");

                // Outside preview the builder drops traces without a cell body itself; in preview
                // they are kept here and split off after Resolve so they can still be shown.
                bool allowKeepOnlyTracesWithCellBody = m_settings.KeepOnlyTracesWithCellBody && (somaProvider != null) && !input.CalculatePreview; // must not internally filter traces intended for preview to prevent pure-C-way traces that do not belong to a cell body from preview result

                // Builds the final trace models from everything added across all tiles, using the
                // tree size, radius, meanshift and grouping preferences.
                traceModels = builder.Resolve(
                        allowKeepOnlyTracesWithCellBody,
                        TracingPreferences.MinimumTreeSize,
                        TracingPreferences.SigmaToRadius,
                        TracingPreferences.MeanshiftIterations,
                        TracingPreferences.MeanshiftEpsilon,
                        TracingPreferences.GroupingRadius,
                        TracingPreferences.ResolvePixelSizeAware,
                        null,
                        monitor.Token);

                if (traceModels != null && traceModels.Length > 0)
                {
                    Log4NetCompatibility.Info(this.m_logger, $"Probablity-based trace model count: {traceModels.Length}");

                    // We need thread-safe list types here as the parallel processing below could
                    // be executed in parallel on two or more cores, and modifiying any of the lists
                    // commonly would results into a race condition.
                    ConcurrentBag<TraceModel> filteredModels = new ConcurrentBag<TraceModel>();

                    // Filter immediately when models are in relatively small numbers
                    if (input.CalculatePreview && m_settings.KeepOnlyTracesWithCellBody && somaProvider != null)
                    {
                        // A SomaIndex of -1 marks a model without a cell body; in preview such
                        // models go to the filtered set and are removed from traceModels, so only
                        // soma-attached models are length-filtered and post-processed.
                        foreach (TraceModel model in traceModels.Where(model => model.SomaIndex == -1))
                        {
                            filteredModels.Add(model);
                        }

                        traceModels = traceModels.Where(model => model.SomaIndex > -1).ToArray();
                    }

                    // Loop over the created trace models, and check the length restrictions.
                    ParallelOptions options = new ParallelOptions() { MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 2) };
                    // Two cores are left free: 8 processors give 6 workers, and 2 or fewer still
                    // give 1.
                    Log4NetCompatibility.Info(this.m_logger, $"Probablity-based max degree of parallelism: {options.MaxDegreeOfParallelism}");
                    double vtraceRadiusFactor = TracingPreferences.VTraceRadiusFactor;

                    // Each model is handled by a single worker; filteredModels is the only
                    // collection shared between workers, hence the ConcurrentBag.
                    Parallel.ForEach(traceModels, options, (traceModel) =>
                    {
                        if (input.CalculatePreview)
                        {
                            // In preview, the overload with an extra out model is used and any
                            // non-null result is collected for display; outside preview, the
                            // overload without that output is used.
                            TracingUtil.FilterByLength(traceModel, out TraceModel filtered, iplPackage.PixelSize, m_settings.MinLength, monitor.Token);

                            if (filtered != null)
                            {
                                filteredModels.Add(filtered);
                            }
                        }
                        else
                        {
                            TracingUtil.FilterByLength(traceModel, iplPackage.PixelSize, m_settings.MinLength, monitor.Token);
                        }

                        // Runs on every model in both modes, after its length filter.
                        TracingUtil.RearrangeIfLinear(traceModel, vtraceRadiusFactor);
                    });

                    Log4NetCompatibility.Info(this.m_logger, $"Probablity-based filter by length - trace model count: {traceModels.Length}");
                    Log4NetCompatibility.Info(this.m_logger, $"Probablity-based applies postprocessing: {PostProcessingRequired}");

                    if (PostProcessingRequired)
                    {
                        // Post processing
                        double postProcessWorkPerTrace = postProcessingWork / traceModels.Length;

                        // Post-processing work is split evenly, e.g. 3 tiles give 3 units, so 60
                        // traces report 0.05 each; a cancel skips models not yet started but does
                        // not stop those already running.
                        Parallel.ForEach(traceModels, options, (traceModel) =>
                        {
                            if (monitor.IsCanceled)
                            {
                                return;
                            }

                            // Simplify also receives the smoothing iterations; Smooth alone is
                            // used only when no simplification error is allowed.
                            if (m_settings.MaxSimplificationError > 0)
                            {
                                traceModel.Simplify(iplPackage.PixelSize, m_settings.SmoothingIterations, m_settings.MaxSimplificationError, new ProgressMonitorProgress(monitor, postProcessWorkPerTrace), monitor.Token);
                            }
                            else
                            {
                                traceModel.Smooth(iplPackage.PixelSize, m_settings.SmoothingIterations, new ProgressMonitorProgress(monitor, postProcessWorkPerTrace), monitor.Token);
                            }
                        });
                    }

                    // Stays empty unless a preview run collected soma-less or length-filtered
                    // models.
                    filteredTraceModels = filteredModels.ToArray();

                    Log4NetCompatibility.Info(this.m_logger, $"Probablity-based after postprocessing - trace model count: {traceModels.Length}");
                    Log4NetCompatibility.Info(this.m_logger, $"Probablity-based filtered trace model count: {filteredTraceModels.Length}");
                }

                // Done is reported before the cancel check, so a canceled run still closes the
                // task.
                monitor.Done();

                if (monitor.IsCanceled)
                {
                    return OperationResult.Canceled();
                }

            } // builder gets disposed here

            // The warning fires above 0.0005 seeds per voxel of the cropped bounds, e.g. more than
            // 500 seeds in a 1,000,000-voxel volume.
            if (input.CalculatePreview)
            {
                // If there are a lot of seeds relative to the volume, a warning is shown to the user
                if ((double)totalSeeds / input.WorkingExtent.CroppedBounds.Volume > 0.0005)
                {
                    input.PreviewResult.Warnings.Add("Too many seeds found, the calculation may take a very long time. Please increase the tubularity sensitivity or seed filter.");
                }

            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Splits the bordered tile again, copies each sub-region into its own device image, and
        /// computes tubularity and seeds there; it returns all seeds shifted into bordered-tile
        /// coordinates, and a cancel leaves seedsInThisTile null.
        /// </summary>
        private OperationResult RunVesselness(TracingInput input, EnvPackage envPackage, IplPackage iplPackage, double[] sigmas, bool planewise, out Seed[] seedsInThisTile, IProgressMonitor monitor)
        {
            seedsInThisTile = null;

            List<Seed> seedList = new List<Seed>(1024); // arbritrary starting size

            // Uses the same overlap as the tiles, together with the processing voxel-size limits
            // from the fields.
            ProcessingProperties processingProperties = new ProcessingProperties((int)m_overlap.X, (int)m_overlap.Y, (int)m_overlap.Z, m_maximumVoxelSizeDuringProcessing, m_overallVoxelSizeDuringProcessing);

            // We need to split again, as the processing maximum setting applies here; however
            // only against the previously split (overall maximum voxel size settings) tile.
            RegionSplitter splitter = new RegionSplitter(envPackage.TileWBorders, processingProperties, 1, planewise); // arbitrary bytes per pixel, only dealing with raw data

            for (int i = 0; i < splitter.SplitCount; ++i)
            {
                ImageRegion region = splitter.GetSplit(i);
                ImageRegion expandedRegion = ImageRegion.Expand(region, (int)m_overlap.X, (int)m_overlap.Y, (int)m_overlap.Z);

                // Sub-regions whose expanded box does not meet the tile are skipped and report no
                // progress.
                if (envPackage.Tile.Intersects(expandedRegion, out ImageRegion intersection))
                {
                    // region is used later on for the output result for the seed boundary component and for the preview
                    // relative to the image space as before. region starts at 0,0,0 (with region coordinates), but the
                    // image and its dimensions start at intersection.Left, intersection.Top, intersection.Front so we
                    // need to introduce the offset to determine the proper adjusted region for the seed boundaries.
                    Point3DF offsetRegion = new Point3DF(region.Left - intersection.Left, region.Top - intersection.Top, region.Front - intersection.Front);

                    // If the region or the signal lies inside the tile and its overall, this cropped region
                    int croppedRegionWidth = intersection.Right - intersection.Left + 1;
                    int croppedRegionHeight = intersection.Bottom - intersection.Top + 1;
                    int croppedRegionDepth = intersection.Back - intersection.Front + 1;

                    // Sizes include both ends, e.g. Left 10 to Right 19 is 10 voxels wide; the
                    // local image holds just this intersection.
                    using (Image localImage = new Image(iplPackage.DeviceWrapper.DeviceInstance, iplPackage.PixelType, croppedRegionWidth, croppedRegionHeight, croppedRegionDepth, 1, false))
                    {
                        // The offset is determined by the start of the intersection minus the start of the tile iself (realtive
                        // to the image space). The end of the intersection is ignored since the length of the intersection
                        // determines the size.
                        int offsetX = intersection.Left - envPackage.TileWBorders.Left;
                        int offsetY = intersection.Top - envPackage.TileWBorders.Top;
                        int offsetZ = intersection.Front - envPackage.TileWBorders.Front;

                        // Create the subset of the tile to be processed in the current run.
                        switch (iplPackage.PixelType)
                        {
                            // Each pixel type copies the sub-box out of the tile image through a
                            // host array of matching element type into the local image.
                            case calnera.ipl.PixelType.UChar:

                                byte[] buffer8 = new byte[croppedRegionWidth * croppedRegionHeight * croppedRegionDepth];

                                iplPackage.Image.Read(0, offsetX, offsetY, offsetZ, croppedRegionWidth, croppedRegionHeight, croppedRegionDepth, buffer8);

                                localImage.Write(0, buffer8);
                                break;

                            case calnera.ipl.PixelType.UShort:

                                ushort[] buffer16 = new ushort[croppedRegionWidth * croppedRegionHeight * croppedRegionDepth];

                                iplPackage.Image.Read(0, offsetX, offsetY, offsetZ, croppedRegionWidth, croppedRegionHeight, croppedRegionDepth, buffer16);

                                localImage.Write(0, buffer16);
                                break;

                            case calnera.ipl.PixelType.UInt:

                                uint[] buffer32 = new uint[croppedRegionWidth * croppedRegionHeight * croppedRegionDepth];

                                iplPackage.Image.Read(0, offsetX, offsetY, offsetZ, croppedRegionWidth, croppedRegionHeight, croppedRegionDepth, buffer32);

                                localImage.Write(0, buffer32);
                                break;

                            case calnera.ipl.PixelType.Float:

                                float[] floatBuffer = new float[croppedRegionWidth * croppedRegionHeight * croppedRegionDepth];

                                iplPackage.Image.Read(0, offsetX, offsetY, offsetZ, croppedRegionWidth, croppedRegionHeight, croppedRegionDepth, floatBuffer);

                                localImage.Write(0, floatBuffer);
                                break;
                        }

                        // TubularitySensitivity and the sigmas shape this map; GatherSeeds then
                        // thresholds it with TubularityThreshold.
                        using (Image tubularity = iplPackage.DeviceWrapper.DeviceInstance.VesselnessAndDirection(localImage, 0, m_settings.TubularitySensitivity, sigmas, iplPackage.PixelSize, planewise))
                        {
                            // Delivery of the work package
                            Bounds4D bounds = new Bounds4D(region.Left, region.Right, region.Top, region.Bottom, region.Front, region.Back, envPackage.Timepoint, envPackage.Timepoint);

                            // The preview goes to PreviewLayers[0], the tubularity layer, shifted
                            // by the tile border offset plus the region offset.
                            if (input.CalculatePreview)
                            {
                                // While the preview image has the full size of the image (or roi) and not just the size of the tile, only the region is filled.
                                IPLProcessingPreviewUtils.WriteIntoPreviewBlock(input.PreviewResult, envPackage.Channel.Channel, this.PreviewLayers[0], bounds, ImageAbstraction.PixelType.Float, tubularity, envPackage.TileBorderOffset + offsetRegion, monitor.Token);
                            }
                            // Each sub-region reports an equal slice, which adds up to
                            // m_vesselnessWork only when every sub-region meets the tile.
                            monitor.Worked(this.m_vesselnessWork / splitter.SplitCount);
                            if (monitor.IsCanceled)
                            {
                                return OperationResult.Canceled();
                            }

                            using (Buffer<Seed> seeds = iplPackage.DeviceWrapper.DeviceInstance.GatherSeeds(tubularity, m_settings.TubularityThreshold, planewise))
                            {
                                if (seeds != null && seeds.Size > 0)
                                {
                                    Seed[] processedSeeds = seeds.Read();
                                    // Capacity is raised once per batch, so the Add loop below
                                    // does not trigger repeated growth.
                                    seedList.Capacity = Math.Max(seedList.Capacity, seedList.Count + processedSeeds.Length);

                                    for (int j = 0; j < processedSeeds.Length; j++)
                                    {
                                        // Move the position into the position calculated by the region splitter.
                                        Seed seed = processedSeeds[j];
                                        // Seed positions are local to the sub-image; e.g. a seed
                                        // at x=5 in a sub-image starting 40 voxels into the
                                        // bordered tile ends up at x=45.
                                        seed.P = new Float3((float)(seed.P.X + offsetX), (float)(seed.P.Y + offsetY), (float)(seed.P.Z + offsetZ));

                                        seedList.Add(seed);
                                    }

                                }
                            }

                            monitor.Worked(this.m_findSeedsWork / splitter.SplitCount);

                            if (monitor.IsCanceled)
                            {
                                return OperationResult.Canceled();
                            }
                        }
                    }
                }
            }

            // With no seeds this is an empty array, which RunCore treats as a tile with nothing to
            // trace.
            seedsInThisTile = seedList.ToArray();

            return OperationResult.Ok();
        }

        /// <summary>
        /// A new array is built on each access; index 0 is the tubularity layer that RunVesselness
        /// writes to.
        /// </summary>
        public PreviewLayerDescription[] PreviewLayers
        {
            get
            {
                return new PreviewLayerDescription[]
                {
                    new PreviewLayerDescription { Id = "tubularity", Name = "Tubularity Map", Description = "shows results after tubularity calculation as a distance map.", Type = PreviewLayerType.Channel },
                    new PreviewLayerDescription { Id = "seeds", Name = "Seeding Result", Description = "shows the detected trace seeds on top of the image.", Type = PreviewLayerType.CellMarkers },
                    new PreviewLayerDescription { Id = "Result", Name = "Result", Description = "shows the traces that are going to be created.", Type = PreviewLayerType.Traces }
                };
            }
        }

        /// <summary>
        /// Holds nothing to release; the per-tile images are disposed inside RunCore.
        /// </summary>
        public void Clear()
        {
        }

        /// <summary>
        /// Needs no per-timepoint preparation and leaves the cache untouched.
        /// </summary>
        public OperationResult PrepareTimepoint(VoxelStorage voxelStorage, ChannelIdentifierWithComponent channel, int timepoint, bool isPreview, ref HistogramCache cache, IProgressMonitor monitor)
        {
            return OperationResult.Ok();
        }
    }
}
