/*
 * Runs spine extraction as a producer–consumer pipeline over image blocks. Init creates the
 * device, the spine finder and a background task that drains a bounded queue of loaded blocks.
 * ProcessBlock, called per block, loads a bordered region and queues it, and the background task
 * passes each block to the subclass's ProcessBlockCore. That method labels the voxels of each
 * trace and calls ExtractSpines, which segments spines, measures and filters their heads, traces
 * their necks and pushes each result into the shared output collection in object coordinates.
 * Release ends the queue, waits for the task and frees the device, so it must come after the last
 * ProcessBlock.
 */
using System.Collections.Concurrent;
using calnera.analysis.classifier;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.utils;
using calnera.analysis.utils;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.objectstore;
using calnera.objectstore.edit;
using calnera.objectstore.edit.trace;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using static System.Math;
// using calnera.ObjectStore.Features; // a namespace this code base lacks; nothing of it is used
// using calnera.objectstore.imaging; // a namespace this code base lacks; nothing of it is used
// using CudaManagement; // a namespace this code base lacks; nothing of it is used
using calnera.processing;
// using calnera.imageAbstraction; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.imageEvaluation;
using calnera.processing.settings;
using calnera.processing.execution;
using calnera.processing.data;
// using calnera.ObjectStore.FeatureProvider; // a namespace this code base lacks; nothing of it is used
using SpinePoint = calnera.ipl.SpinePoint;
using System.Threading.Tasks;

namespace calnera.analysis.tracing.spineTracer
{
    internal abstract class SpineProcessorBase : BaseProcessor
    {
        /// <summary>
        /// Relative progress weights; ExtractSpines splits 5 + 1 + 4 + 4/2 = 12 units over its
        /// stages, and ProcessBlock reuses two of them as 1 unit for loading and 4 for the
        /// sub-monitor.
        /// </summary>
        private const double SegmentSpineWork = 5;
        private const double CalcHeadRadiusWork = 1;
        private const double TraceWork = 4;

        protected TraceEditSession m_session;
        protected SpineTracerInput m_input;
        protected BlockingCollection<ExtractedSpine> m_extractedSpines;
        /// <summary>
        /// Bounded to three entries, so a producer's Add waits once three loaded blocks are
        /// pending.
        /// </summary>
        protected BlockingCollection<SpineExtractionBlock> m_loadedBlocks = new(3);

        /// <summary>
        /// Results of every ProcessBlockCore run are added in here by the background task and
        /// returned from Release.
        /// </summary>
        protected OperationResult m_result = OperationResult.Ok();

        /// <summary>
        /// Minimum and maximum of the first input channel for the current frame, set by
        /// PrepareFrame.
        /// </summary>
        protected Extrema m_extrema;

        protected SpineExtractionSettings m_settings;

        protected IplDeviceWrapper m_deviceWrapper;
        protected SpineFinder m_spineFinder;
        protected Task m_extractionTask;

        /// <summary>
        /// Input offset and zoom map object coordinates into working-image coordinates.
        /// </summary>
        protected double m_inputOffsetX;
        protected double m_inputOffsetY;
        protected double m_inputOffsetZ;

        protected double m_inputZoomX;
        protected double m_inputZoomY;
        protected double m_inputZoomZ;

        /// <summary>
        /// Output offset and zoom map working-image coordinates back into object coordinates.
        /// </summary>
        protected double m_outputOffsetX;
        protected double m_outputOffsetY;
        protected double m_outputOffsetZ;

        protected double m_outputZoomX;
        protected double m_outputZoomY;
        protected double m_outputZoomZ;

        protected SpineProcessorBase(TraceEditSession session, SpineTracerInput input, BlockingCollection<ExtractedSpine> extractedSpines,
            SpineExtractionSettings settings)
        {
            m_session = session;
            m_input = input;
            m_extractedSpines = extractedSpines;
            m_settings = settings;

            // Zoom is the working size over the object size; for example 512 working voxels over
            // 1024 object voxels gives 0.5.
            m_inputZoomX = (double)m_input.WorkingExtent.CompleteBounds.SizeX / m_input.WorkingObjectExtent.CompleteBounds.SizeX;
            m_inputZoomY = (double)m_input.WorkingExtent.CompleteBounds.SizeY / m_input.WorkingObjectExtent.CompleteBounds.SizeY;
            m_inputZoomZ = (double)m_input.WorkingExtent.CompleteBounds.SizeZ / m_input.WorkingObjectExtent.CompleteBounds.SizeZ;
            // Offset aligns the cropped origins: with working X1 = 10, object X1 = 20 and zoom
            // 0.5, the offset is 10 − 20 × 0.5 = 0.
            m_inputOffsetX = m_input.WorkingExtent.CroppedBounds.X1 - m_input.WorkingObjectExtent.CroppedBounds.X1 * m_inputZoomX;
            m_inputOffsetY = m_input.WorkingExtent.CroppedBounds.Y1 - m_input.WorkingObjectExtent.CroppedBounds.Y1 * m_inputZoomY;
            m_inputOffsetZ = m_input.WorkingExtent.CroppedBounds.Z1 - m_input.WorkingObjectExtent.CroppedBounds.Z1 * m_inputZoomZ;

            m_outputZoomX = (double)m_input.WorkingObjectExtent.CompleteBounds.SizeX / m_input.WorkingExtent.CompleteBounds.SizeX;
            m_outputZoomY = (double)m_input.WorkingObjectExtent.CompleteBounds.SizeY / m_input.WorkingExtent.CompleteBounds.SizeY;
            m_outputZoomZ = (double)m_input.WorkingObjectExtent.CompleteBounds.SizeZ / m_input.WorkingExtent.CompleteBounds.SizeZ;
            // Algebraic inverse of the input mapping: with zoom 2, object X1 = 20 and working X1 =
            // 10, x = 4 maps to 4 × 2 + (20 − 10 × 2) = 8, and 8 maps back to 8 × 0.5 + 0 = 4.
            m_outputOffsetX = m_input.WorkingObjectExtent.CroppedBounds.X1 - m_input.WorkingExtent.CroppedBounds.X1 * m_outputZoomX;
            m_outputOffsetY = m_input.WorkingObjectExtent.CroppedBounds.Y1 - m_input.WorkingExtent.CroppedBounds.Y1 * m_outputZoomY;
            m_outputOffsetZ = m_input.WorkingObjectExtent.CroppedBounds.Z1 - m_input.WorkingExtent.CroppedBounds.Z1 * m_outputZoomZ;
        }

        public override OperationResult PrepareFrame(Extent extent, int frame, IProgressMonitor monitor)
        {
            EvaluationRequest request = new EvaluationRequest(m_input.InputVoxelStorage, m_input.InputChannels.First().Channel, frame, false)
            {
                EvaluatorId = ImageEvaluationIdentifiers.ExtremaEvaluatorID,
                Settings = [ProcessingSettings.Empty],
                Component = m_input.InputChannels.First().Component
            };
            // Only the first input channel and its component are measured; FirstOrDefault leaves
            // the field null when the evaluator returns nothing.
            m_extrema = ImageEvaluatorUtil.Evaluate<Extrema>(request, monitor)?.FirstOrDefault();

            return base.PrepareFrame(extent, frame, monitor);
        }

        public override OperationResult Init(Extent extent, IProgressMonitor monitor)
        {
            m_deviceWrapper = calnera.cudaManagement.CudaManagement.IplWrapperFactory.CreateIplDeviceWrapper(new IplDeviceWrapperOptions(null, false));
            m_spineFinder = new SpineFinder(m_deviceWrapper.DeviceInstance, m_settings.MaxSpineLength, m_settings.HeadThreshold,
                new calnera.ipl.PixelSize(extent.PixelSize.X, extent.PixelSize.Y, extent.PixelSize.Z));
            // The loop runs until CompleteAdding has been called and the queue is empty; TryTake
            // without a timeout returns at once when no block is waiting.
            m_extractionTask = Task.Factory.StartNew(() =>
            {
                while (!m_loadedBlocks.IsCompleted)
                {
                    if (m_loadedBlocks.TryTake(out SpineExtractionBlock block))
                    {
                        try
                        {
                            if (!monitor.IsCanceled)
                            {
                                // Once the monitor is canceled, queued blocks are still taken and
                                // freed but no longer processed.
                                m_result += ProcessBlockCore(block);
                            }
                        }
                        finally
                        {
                            // Runs even if ProcessBlockCore throws, so each dequeued block's
                            // device images are always released; the probability image may be null
                            // for subclasses that never set it.
                            block.IntensityImage.Dispose();
                            block.ProbabilityImage?.Dispose();
                        }
                    }
                }
            });
            return base.Init(extent, monitor);
        }

        public override OperationResult ProcessBlock(Block block, IProgressMonitor monitor)
        {
            // Five units: 1 after the intensity load and 4 handed to the sub-monitor the
            // background task uses.
            monitor.BeginTask(5);

            // overlap region by kernel more than maximum spine length is not of interest
            ImageRegion regionOverlap = ImageRegion.Expand(block.Region, ProcessingProperties.Kernel.RadiusX, ProcessingProperties.Kernel.RadiusY,
                ProcessingProperties.Kernel.RadiusZ);

            // make sure not to access data outside the valid region
            if (!regionOverlap.Intersects(VoxelStorageUtil.GetUsableDataBoundsForChannels(m_input.InputVoxelStorage, m_input.InputVoxelStorage.Extent.Channels).ToImageRegion(), out regionOverlap))
            {
                // The intersection with the usable data bounds also clips regionOverlap, which is
                // empty here, so nothing is loaded.
                monitor.Done();
                return OperationResult.Ok();
            }

            GeometryBounds boundsWithBorder = regionOverlap.ToGeometryBounds();
            TraceRegionMaskBuilder builder = new TraceRegionMaskBuilder(new[] { m_input.WorkingExtent.PixelSize.X, m_input.WorkingExtent.PixelSize.Y, m_input.WorkingExtent.PixelSize.Z },
                m_inputOffsetX, m_inputOffsetY, m_inputOffsetZ,
                m_inputZoomX, m_inputZoomY, m_inputZoomZ);

            // skip empty regions
            if (!m_session.GetLoadedTraceEditSupports().Any(trace => builder.Intersects(trace.Trace.Trace, boundsWithBorder)))
            {
                monitor.Done();
                return OperationResult.Ok();
            }

            SpineExtractionBlock extractionBlock = new SpineExtractionBlock
            {
                Block = block,
                RegionWithBorder = regionOverlap,
                BoundsWithBorder = boundsWithBorder,
                IntensityImage = new Image(m_deviceWrapper.DeviceInstance,
                    IplUtil.PixelTypeConversion(m_input.InputVoxelStorage.Extent.PixelType),
                    regionOverlap.Width, regionOverlap.Height, regionOverlap.Depth, 1, false),
                Monitor = new SubProgressMonitor(monitor, TraceWork)
            };

            TracingUtil.LoadImagedata(m_input.InputVoxelStorage, regionOverlap, m_input.InputChannel, block.Frame, extractionBlock.IntensityImage);
            // Advances by the weight of the load step; the remaining 4 units are reported through
            // the block's sub-monitor.
            monitor.Worked(CalcHeadRadiusWork);

            if (monitor.IsCanceled)
            {
                extractionBlock.IntensityImage.Dispose();
                return OperationResult.Canceled();
            }

            m_loadedBlocks.Add(extractionBlock);

            return OperationResult.Ok();
        }

        protected abstract OperationResult ProcessBlockCore(SpineExtractionBlock block);

        public override OperationResult Release(Extent extent, bool cleanUpOnly, IProgressMonitor monitor)
        {
            // Lets the background loop finish once it has drained the blocks still queued.
            m_loadedBlocks.CompleteAdding();
            try
            {
                Task.WaitAll(m_extractionTask);
            }
            catch (OperationCanceledException)
            {

            }
            finally
            {
                // Disposed in finally so the device and finder are released even if waiting fails.
                m_spineFinder.Dispose();
                m_deviceWrapper.Dispose();
            }

            // Combines the accumulated block results with the base class's own release result.
            return m_result + base.Release(extent, cleanUpOnly, monitor);
        }

        protected void FillTraceLabels(SpineExtractionBlock block, Image traceMap, bool createTraceMask, out RegionMask3D traceMask, ParallelProgressMonitor monitor)
        {
            // One label per voxel of the bordered region, filled on the CPU and uploaded to
            // traceMap in a single write.
            uint[] labels = new uint[block.RegionWithBorder.Volume];

            RegionMask3D localTraceMask = createTraceMask ? new RegionMask3D() : null;

            BlockingCollection<RegionMask3D> regionMasks = new BlockingCollection<RegionMask3D>();
            // A single consumer writes every mask into labels and the union, so parallel producers
            // never touch the buffer or the union directly.
            Task insert = Task.Factory.StartNew(() =>
            {
                while (!regionMasks.IsCompleted && !monitor.IsCanceled)
                {
                    if (regionMasks.TryTake(out RegionMask3D mask))
                    {
                        // Each mask is filled with its tag, the trace's object id, so a voxel's
                        // label identifies the trace covering it.
                        RegionMaskOperations3D.FillInBuffer(mask, block.BoundsWithBorder, labels, 0, (long)mask.Tag, monitor.Token);
                        if (createTraceMask)
                        {
                            localTraceMask = RegionMaskOperations3D.Union(localTraceMask, mask);
                        }
                        monitor.Worked();
                    }
                }
            });

            try
            {
                ParallelOptions options = new ParallelOptions { CancellationToken = monitor.Token };
                double[] ps = new double[] { m_input.WorkingExtent.PixelSize.X, m_input.WorkingExtent.PixelSize.Y, m_input.WorkingExtent.PixelSize.Z };
                // Masks are built in parallel, one per loaded trace; a new builder is made per
                // iteration so no builder instance is shared between threads.
                Parallel.ForEach(m_session.GetLoadedTraceEditSupports(), options, trace =>
                {
                    RegionMask3D mask = new TraceRegionMaskBuilder(ps, m_inputOffsetX, m_inputOffsetY, m_inputOffsetZ,
                        m_inputZoomX, m_inputZoomY, m_inputZoomZ).GetRegionMask(trace.Trace.Trace, block.BoundsWithBorder);
                    mask.Tag = trace.ObjectId;
                    regionMasks.Add(mask);
                });
            }
            catch (OperationCanceledException)
            {

            }
            finally
            {
                // Completing in finally lets the consumer loop end even when the parallel loop was
                // canceled.
                regionMasks.CompleteAdding();
            }

            // Waits until every queued mask has been written before labels is read or the union is
            // returned.
            insert.Wait();

            traceMask = localTraceMask;

            // traceMask is still assigned, but after cancellation traceMap is left unwritten.
            if (monitor.IsCanceled)
            {
                return;
            }

            traceMap.Write(0, labels);
        }

        protected OperationResult ExtractSpines(SpineExtractionBlock block, Image traceLabels, Image spineProbability, Image neckProbability, IProgressMonitor monitor)
        {
            // 5 + 1 + 4 + 2 = 12 units in total.
            double totalWork = SegmentSpineWork + CalcHeadRadiusWork + TraceWork + (TraceWork / 2);
            monitor.BeginTask(totalWork);
            try
            {
                using Image spineLabels = m_spineFinder.SegmentSpines(spineProbability, traceLabels, new ProgressMonitorProgress(monitor, SegmentSpineWork), monitor.Token);
                monitor.Worked(SegmentSpineWork);
                // A null label image skips head finding, tracing and output, and the method still
                // reports success.
                if (spineLabels != null)
                {
                    List<StorageObject> spines = null;
                    SpinePoint[] spineHeadPoints = m_spineFinder.CalculateSpineHeads(spineLabels, new ProgressMonitorProgress(monitor, CalcHeadRadiusWork), monitor.Token);
                    if (m_settings.SpineHeadFilter is not null)
                    {
                        // Head filter values are diameters in geometric units; halving gives a
                        // radius, and dividing by the finer XY pixel size gives pixels, so a lower
                        // value of 0.4 at 0.1 per pixel keeps heads with radius ≥ 2 pixels.
                        double unitConvert = Min(m_input.WorkingExtent.PixelSize.X, m_input.WorkingExtent.PixelSize.Y);
                        var setting = UnitConverter.ToType(m_settings.SpineHeadFilter, UnitType.Geometric);
                        double lowerRadiusThreshold = setting.LowerValue / 2 / unitConvert;
                        double upperRadiusThreshold = setting.UpperValue / 2 / unitConvert;
                        spineHeadPoints = spineHeadPoints.Where(head => head.Radius >= lowerRadiusThreshold && head.Radius <= upperRadiusThreshold).ToArray();
                    }
                    monitor.Worked(CalcHeadRadiusWork);

                    // Necks are traced through the neck image from each kept head toward the trace
                    // labels.
                    calnera.ipl.Spine[] spinesPoints = m_spineFinder.Trace(neckProbability, spineHeadPoints, traceLabels, new ProgressMonitorProgress(monitor, TraceWork), monitor.Token);
                    monitor.Worked(TraceWork);

                    SubProgressMonitor storageMonitor = new SubProgressMonitor(monitor, TraceWork / 2);
                    storageMonitor.BeginTask(spinesPoints.Length);

                    foreach (calnera.ipl.Spine spine in spinesPoints)
                    {
                        m_extractedSpines.Add(new ExtractedSpine()
                        {
                            SpineObject = spines is null || spine.Label == 0 ? null : spines[(int)spine.Label - 1],
                            NeuronEditSupport = spine.TraceLabel == 0 ? null : m_session.GetNeuronEditSupport((int)spine.TraceLabel),
                            Path = spine.Path.Select(point => new calnera.objectstore.TracePoint((point.Position.X + block.RegionWithBorder.Left) * m_outputZoomX + m_outputOffsetX,
                                                                                                (point.Position.Y + block.RegionWithBorder.Top) * m_outputZoomY + m_outputOffsetY,
                                                                                                (point.Position.Z + block.RegionWithBorder.Front) * m_outputZoomZ + m_outputOffsetZ, point.Radius * m_outputZoomX)).ToArray()
                        });
                        storageMonitor.Worked(1);
                    }
                    monitor.Done();
                }
            }
            catch (OperationCanceledException)
            {
                return OperationResult.Canceled();
            }
            return OperationResult.Ok();
        }
    }
}
