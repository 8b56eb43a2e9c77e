/*
 * Subtracts a varying background from image data in two phases. Init creates a temporary voxel
 * storage, and Prepare fills it with a pre-smoothed background taken from the input channel,
 * either plane by plane or averaged over planes, frames or both, depending on AveragingMode.
 * Prepare also fills the per-frame shift table when the subtraction type is PreserveDark. Block
 * processing then reads each input block together with the matching block of the temporary storage
 * and runs the filter (or its preview) on the pair. Init must run before Prepare, Prepare before
 * the block steps, and Release closes the temporary storage at the end.
 */
using calnera.analysis.binaryImageToImage.filters;
using calnera.analysis.binaryImageToImage.operations;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preview;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.processing.data;
using calnera.processing.execution;
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using calnera.processing.impl;

namespace calnera.analysis.binaryImageToImage.processing
{
    class BackgroundVaryingCorrectionProcessor : BackgroundCorrectionBaseProcessor
    {
        #region Members

        /// <summary>
        /// Set from the filter on each preview run; index 0 describes the background layer read
        /// from temporary storage and index 1 the filter result, so at least two entries are
        /// needed.
        /// </summary>
        private PreviewLayerDescription[] m_previewLayerDescriptions = null;
        /// <summary>
        /// SinglePlane writes one smoothed plane per input plane and frame, while the other modes
        /// collapse planes, frames or both into a single averaged background.
        /// </summary>
        private BackgroundCorrectionAveragingMode m_averagingMode = BackgroundCorrectionAveragingMode.SinglePlane;
        /// <summary>
        /// One entry per frame of the bounds used in Prepare, indexed by block frame minus
        /// m_frameOffset; entries stay null unless the subtraction type is PreserveDark.
        /// </summary>
        private double[][] m_shifts = null;
        /// <summary>
        /// The first cropped frame, subtracted from a block's frame to index m_shifts; e.g. T1 = 3
        /// and block frame 5 give entry 2.
        /// </summary>
        private int m_frameOffset = 0;
        /// <summary>
        /// Recreated for every split in the averaging methods and shared by their parallel workers,
        /// which is why each ProcessBlock call on it is made under a lock on this object.
        /// </summary>
        private MultaryAvgImageToImageFilter m_averageFilter;

        #endregion

        #region Properties

        public BackgroundVaryingCorrectionFilter Filter { get; set; }

        public VoxelStorage TempVoxelStorage { get; set; }

        /// <summary>
        /// The setter acts only when the value changes: switching to SinglePlane adds the PlaneWise
        /// flag, and switching to another mode leaves the flags as they were.
        /// </summary>
        public BackgroundCorrectionAveragingMode AveragingMode
        {
            get { return m_averagingMode; }
            set
            {
                if (m_averagingMode != value)
                {
                    m_averagingMode = value;

                    if (m_averagingMode == BackgroundCorrectionAveragingMode.SinglePlane)
                    {
                        ProcessingFlags |= calnera.analysis.imageProcessing.processing.ProcessingFlags.PlaneWise;
                    }
                }
            }
        }

        /// <summary>
        /// Starts from the filter's own requirements for the input pixel size and type and adds
        /// room for two more pixels per voxel, e.g. 4 bytes per voxel for 2-byte pixels. A kernel
        /// of 0 asks for no overlap between neighbouring blocks.
        /// </summary>
        public override ProcessingProperties ProcessingProperties
        {
            get
            {
                var properties = new ProcessingProperties(Filter.ProcessingProperties(InputStorage.Scope.PixelSize, InputStorage.Scope.PixelType));
                properties.OverallVoxelSizeDuringProcessing += InputStorage.Scope.PixelType.Info().SizeInBytes * 2;
                properties.Kernel = new calnera.processing.execution.KernelSize(0);

                return properties;
            }
        }

        /// <summary>
        /// Used when reading and splitting input for pre-smoothing in Prepare; besides the two
        /// extra pixels per voxel overall, it also raises the maximum per-voxel size by one pixel.
        /// </summary>
        protected ProcessingProperties ProcessingPropertiesSmoothing
        {
            get
            {
                var properties = new ProcessingProperties(Filter.ProcessingPropertiesSmoothing(InputStorage.Scope.PixelSize, InputStorage.Scope.PixelType));
                properties.OverallVoxelSizeDuringProcessing += InputStorage.Scope.PixelType.Info().SizeInBytes * 2;
                properties.MaximumVoxelSizeDuringProcessing += InputStorage.Scope.PixelType.Info().SizeInBytes;

                return properties;
            }
        }

        #endregion

        #region Constructor

        public BackgroundVaryingCorrectionProcessor()
        {
            m_averagingMode = BackgroundCorrectionAveragingMode.SinglePlane;
        }

        #endregion

        #region IProcessor<StandardFilter> Members

        /// <summary>
        /// Prepare tracks 1 monitor unit, or 2 when PreserveDark adds the shift computation.
        /// </summary>
        public override OperationResult Prepare(Extent extent, IProgressMonitor monitor) // Optional
        {
            monitor.BeginTask("Calculate Thresholds", 1 + (Filter.SubtractionType == calnera.processing.settings.SubtractionType.PreserveDark ? 1 : 0));

            // A one-plane XY region at Z = 0; it is kept as it is when splitting by plane and
            // replaced below with a full-depth region otherwise.
            var bounds2D = new ImageRegion(extent.CroppedBounds.X1, extent.CroppedBounds.Y1, 0, extent.CroppedBounds.SizeX, extent.CroppedBounds.SizeY, 1);
            var properties = ProcessingPropertiesSmoothing;
            bool splitByPlane = m_averagingMode == BackgroundCorrectionAveragingMode.MeanOverPlanes || m_averagingMode == BackgroundCorrectionAveragingMode.MeanOverPlanesAndFrames;

            // Starts from all usable data, then narrows time to the cropped range unless frames
            // are averaged, and Z to the cropped range unless planes are averaged. For example,
            // MeanOverFrames with cropped frames 3..5 and usable frames 0..9 still averages all
            // ten frames.
            Bounds4D bounds4D = InputStorage.GetUsableDataBoundsForChannel(InputChannel);
            if (m_averagingMode == BackgroundCorrectionAveragingMode.SinglePlane || m_averagingMode == BackgroundCorrectionAveragingMode.MeanOverPlanes)
            {
                bounds4D.T1 = extent.CroppedBounds.T1;
                bounds4D.T2 = extent.CroppedBounds.T2;
            }
            if (m_averagingMode == BackgroundCorrectionAveragingMode.SinglePlane || m_averagingMode == BackgroundCorrectionAveragingMode.MeanOverFrames)
            {
                bounds4D.Z1 = extent.CroppedBounds.Z1;
                bounds4D.Z2 = extent.CroppedBounds.Z2;
            }

            if (!splitByPlane)
                bounds2D = new ImageRegion(extent.CroppedBounds.X1, extent.CroppedBounds.Y1, bounds4D.Z1, extent.CroppedBounds.SizeX, extent.CroppedBounds.SizeY, bounds4D.SizeZ);
            // Splits the region into pieces sized from the smoothing memory needs and the
            // processor count; each averaging method then works split by split.
            var splitter = new RegionSplitter(bounds2D, properties, Memory.AvailableProcessors(), splitByPlane);

            try
            {
                // The smoothing state is set up for the temporary storage's pixel size and type,
                // and the finally block releases it even when a step throws.
                Filter.InitializePreSmoothing(TempVoxelStorage.GetPixelSize(), TempVoxelStorage.GetPixelType());

                int frameCount = bounds4D.SizeT;

                m_frameOffset = extent.CroppedBounds.T1;

                // Sized from bounds4D.SizeT, which in the frame-averaging modes covers all usable
                // frames and not only the cropped ones.
                m_shifts = new double[frameCount][];

                // One shift array is computed and the same array reference is stored for every
                // frame.
                if (Filter.SubtractionType == calnera.processing.settings.SubtractionType.PreserveDark)
                {
                    var tmp = ComputeShiftValue(extent, new SubProgressMonitor(monitor, 1));

                    for (int t = 0; t < frameCount; t++)
                        m_shifts[t] = tmp;
                }

                // Each mode fills the temporary storage in its own layout, which
                // ReadBlockTempStorage must read back the same way.
                switch (m_averagingMode)
                {
                    case BackgroundCorrectionAveragingMode.SinglePlane:
                        WriteAllToScope(bounds4D, splitter, new SubProgressMonitor(monitor, 1));
                        break;

                    case BackgroundCorrectionAveragingMode.MeanOverPlanes:
                        AverageOverPlanes(bounds4D, splitter, new SubProgressMonitor(monitor, 1));
                        break;

                    case BackgroundCorrectionAveragingMode.MeanOverFrames:
                        AverageOverFrames(bounds4D, splitter, new SubProgressMonitor(monitor, 1));
                        break;


                    case BackgroundCorrectionAveragingMode.MeanOverPlanesAndFrames:
                        AverageOverFramesAndPlanes(bounds4D, splitter, new SubProgressMonitor(monitor, 1));
                        break;
                }
            }
            finally
            {
                Filter.ReleasePreSmoothing();
            }

            return base.Prepare(extent, monitor);
        }

        /// <summary>
        /// The temporary storage has to exist before Prepare, which writes the pre-smoothed
        /// background into it.
        /// </summary>
        public override OperationResult Init(Extent extent, IProgressMonitor monitor) // Optional
        {
            TempVoxelStorage = StorageFactory.CreateTemporaryVoxelStorage(DocumentName, extent.Channels, extent);

            return base.Init(extent, monitor);
        }

        public override OperationResult Release(Extent extent, bool cleanUpOnly, IProgressMonitor monitor) // Optional
        {
            // The storage may already be closed by the error path in ProcessBlock, so it is closed
            // here only if still open.
            if (TempVoxelStorage != null && !TempVoxelStorage.IsClosed)
            {
                TempVoxelStorage.Close(null, false, false, new NullProgressMonitor());
            }

            return base.Release(extent, cleanUpOnly, monitor);
        }

        /// <summary>
        /// The filter gets a per-block thread limit and its main-run state here; FinishBlocks
        /// releases that state and resets the limit to -1.
        /// </summary>
        public override OperationResult PrepareBlocks(Block[,,] blocks, IProgressMonitor monitor) // Optional
        {
            Filter.MaximumNumberOfThreads = GetAvailableNumberOfThreadsPerBlock();
            Filter.Initialize(InputStorage.Scope.PixelSize, InputStorage.Scope.PixelType);

            return base.PrepareBlocks(blocks, monitor);
        }

        /// <summary>
        /// Any exception closes the temporary storage and reports an error. Later blocks then fail
        /// too, because ReadBlockTempStorage throws for a closed storage and that lands in this
        /// same catch.
        /// </summary>
        public override OperationResult ProcessBlock(Block block, IProgressMonitor monitor)
        {
            try
            {
                if (CalculatePreview)
                {
                    return ProcessBlock(block, monitor, Preview);
                }

                return ProcessBlock(block, monitor, Process);
            }
            catch (Exception)
            {
                TempVoxelStorage.Close(null, false, false, new NullProgressMonitor());
                return new OperationResult(OperationResultSeverity.Error, "fail");
            }
        }

        public override OperationResult FinishBlocks(Block[,,] blocks, bool cleanUpOnly, IProgressMonitor monitor) // Optional
        {
            Filter.Release();
            Filter.MaximumNumberOfThreads = -1;

            return MonitorUtils.Result(monitor);
        }

        #endregion

        #region IOperation Members

        /// <summary>
        /// Step 1 counts one unit per cropped frame plus one for the PreserveDark shift, step 4
        /// counts one unit, and every other step counts nothing.
        /// </summary>
        public override double RequiredWorkAmount(Extent extent, int step)
        {
            switch (step)
            {
                // calculate tresholds
                case 1:
                    return extent.CroppedBounds.SizeT + (Filter.SubtractionType == calnera.processing.settings.SubtractionType.PreserveDark ? 1 : 0);

                // write results
                case 4:
                    return 1;
            }

            return 0;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Splits 10 monitor units as 1 for the temporary block, 1 for the input block and 8 for
        /// the executor. The input is read with the temporary storage's usable bounds, and a null
        /// input or a cancellation returns Canceled before the executor runs.
        /// </summary>
        protected OperationResult ProcessBlock(Block block, IProgressMonitor monitor, Func<Block, ProcessingBlock,ProcessingBlock, IProgressMonitor, OperationResult> executor)
        {
            monitor.BeginTask(10);

            ProcessingBlock input;
            ProcessingBlock input2;

            OperationResult result = OperationResult.Ok();

            ProcessingProperties properties = ProcessingProperties;

            Bounds4D bounds4D = TempVoxelStorage.GetUsableDataBoundsForChannel(InputChannel);

            // Read Blocks
            input2 = ReadBlockTempStorage(block, InputChannel, properties, new SubProgressMonitor(monitor, 1));
            input = ReadBlock(bounds4D, block, properties, new SubProgressMonitor(monitor, 1));
            if (input == null || monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }

            // An executor error is returned at once, without marking the monitor done.
            result += executor(block, input, input2, new SubProgressMonitor(monitor, 8));
            if (!result.IsOk) return result;

            monitor.Done();

            return result + MonitorUtils.Result(monitor);
        }

        /// <summary>
        /// Writes into OutputStorage, or into InputStorage when no output storage is set.
        /// </summary>
        protected OperationResult Process(Block block, ProcessingBlock input, ProcessingBlock input2, IProgressMonitor monitor)
        {
            // Init Blocks
            ProcessingBlock output = VoxelDataLoader.InitOutputBlock(OutputStorage ?? InputStorage, block, OutputChannel);


            OperationResult result = OperationResult.Ok();

            // The memory pressure is the overall per-voxel size times the block volume; GC.Collect
            // runs first, and the finally block removes the same amount whatever the outcome.
            var allocatedMemory = ProcessingProperties.OverallVoxelSizeDuringProcessing * input.Volume;
            System.GC.Collect();
            System.GC.AddMemoryPressure(allocatedMemory);

            monitor.BeginTask(6);
            try
            {
                // Chooses this frame's shift; e.g. with m_frameOffset 3 a block in frame 5 uses
                // m_shifts[2], which is null unless PreserveDark was chosen.
                Filter.Shift = m_shifts[block.Frame - m_frameOffset];

                // The filter gets 4 of the 6 units when a MinMaxGatherer is set and 5 otherwise,
                // and the write takes 1 more.
                result += Filter.Run(input, input2, output, new SubProgressMonitor(monitor, MinMaxGatherer != null ? 4 : 5));
                if (!result.IsOk) return result;

                WriteBlock(output, new SubProgressMonitor(monitor, 1));
            }
            finally
            {
                // ensure that allocated memory will not be freed before processing is complete
                System.GC.KeepAlive(input);
                System.GC.KeepAlive(output);
                System.GC.RemoveMemoryPressure(allocatedMemory);
            }

            monitor.Done();

            return result;
        }

        /// <summary>
        /// Uses the same shift and memory-pressure steps as Process, but sends the results to
        /// PreviewResult instead of the output storage.
        /// </summary>
        protected OperationResult Preview(Block block, ProcessingBlock input, ProcessingBlock input2, IProgressMonitor monitor)
        {
            IntermediateBlock outputIntermediate = null;
            OperationResult result = OperationResult.Ok();

            var allocatedMemory = ProcessingProperties.OverallVoxelSizeDuringProcessing * input.Volume;
            System.GC.Collect();
            System.GC.AddMemoryPressure(allocatedMemory);

            try
            {
                Filter.Shift = m_shifts[block.Frame - m_frameOffset];
                m_previewLayerDescriptions = Filter.PreviewLayerDescriptions;

                // Init Blocks
                outputIntermediate = InitPreviewBlock(block, 1);


                // Writes into a one-layer intermediate block that becomes preview layer 1; the
                // background block read from temporary storage becomes preview layer 0.
                result += Filter.RunPreview(input, input2, outputIntermediate, new SubProgressMonitor(monitor, 5));
                if (!result.IsOk) return result;


                ProcessingPreviewUtils.WriteIntoPreviewBlock(PreviewResult, InputChannel, new PreviewLayerDescription[] { m_previewLayerDescriptions[1] }, outputIntermediate, new SubProgressMonitor(monitor, 1));
                ProcessingPreviewUtils.WriteIntoPreviewBlock(PreviewResult, InputChannel, m_previewLayerDescriptions[0], input2, new NullProgressMonitor(monitor));
            }
            finally
            {
                // ensure that allocated memory will not be freed before processing is complete
                System.GC.KeepAlive(input);
                System.GC.KeepAlive(outputIntermediate);
                System.GC.RemoveMemoryPressure(allocatedMemory);
            }

            return result;
        }

        /// <summary>
        /// Builds a block on the temporary storage and fills its buffer one plane at a time, with
        /// the XY region clipped to the temporary bounds. Buffer positions still advance by the
        /// unclipped block area per plane.
        /// </summary>
        private ProcessingBlock ReadBlockTempStorage(Block block, ChannelIdentifier channel, ProcessingProperties properties, IProgressMonitor monitor)
        {
            Bounds4D bounds4D = TempVoxelStorage.GetUsableDataBoundsForChannel(channel);
            // Throws when the temporary storage is missing, closed or has no channels;
            // ProcessBlock's catch turns this into an error result.
            if (TempVoxelStorage == null || TempVoxelStorage.IsClosed || TempVoxelStorage.Extent.Channels.Length == 0)
                throw new Exception("Could not read secondary image set");

            monitor.BeginTask(1);
            // These flags mirror how the averaging methods wrote the storage: a collapsed axis is
            // stored at index 0.
            bool takeFirstFrame = (m_averagingMode == BackgroundCorrectionAveragingMode.MeanOverPlanesAndFrames || m_averagingMode == BackgroundCorrectionAveragingMode.MeanOverFrames);
            bool takeFirstPlane = (m_averagingMode == BackgroundCorrectionAveragingMode.MeanOverPlanesAndFrames || m_averagingMode == BackgroundCorrectionAveragingMode.MeanOverPlanes);

            ProcessingBlock input = VoxelDataLoader.InitInputBlock(TempVoxelStorage, bounds4D, block, channel, properties);


            var region = new Rectangle(input.Bounds.X1, input.Bounds.Y1, input.Bounds.SizeX, input.Bounds.SizeY);

            region.Intersect(bounds4D.Bounds2D);

            int twoDArea = (input.Bounds.SizeX * input.Bounds.SizeY);

            int position = 0;
            for (int z = input.Bounds.Z1; z <= input.Bounds.Z2; z++)
            {
                // The temp storage holds a single frame when averaging over frames, so frame
                // index 0 is read there; otherwise the frame is made
                // relative to the temp bounds' first frame.
                int frame = (takeFirstFrame ? 0 : block.Frame - bounds4D.T1);
                // When planes are not averaged the plane is relative to the temporary bounds; e.g.
                // block Z 4..6 with Z1 = 2 reads planes 2, 3 and 4.
                int plane = (takeFirstPlane ? 0 : z - bounds4D.Z1);

                TempVoxelStorage.ReadChannel(region, input.Buffer, position, frame, plane, channel);
                position += twoDArea;

                // A cancellation returns null, leaving the block partly filled.
                if (monitor.IsCanceled)
                {
                    return null;
                }
            }

            monitor.Done();

            return input;
        }

        private IntermediateBlock InitPreviewBlock(Block block, int previewLayerCount)
        {
            return VoxelDataLoader.InitPreviewBlock(InputStorage, block, OutputChannel, previewLayerCount);
        }

        /// <summary>
        /// Writes each Z plane of the block at frame Bounds.T and plane z without any offset, so
        /// callers must first set the block's bounds to coordinates relative to the temporary
        /// storage. Nothing happens when TempVoxelStorage is null.
        /// </summary>
        void WriteBlockToTempVoxelStorage(ProcessingBlock block, ChannelIdentifier chan, IProgressMonitor monitor)
        {
            int write = 0;

            if (TempVoxelStorage != null) write++;
            if (MinMaxGatherer != null) write++;

            if (TempVoxelStorage != null)
            {
                var region = new Rectangle(block.Bounds.X1, block.Bounds.Y1, block.Bounds.SizeX, block.Bounds.SizeY);

                int twoDArea = (block.Bounds.SizeX * block.Bounds.SizeY);

                var tempBounds = TempVoxelStorage.GetUsableDataBoundsForChannel(chan);

                int frame = block.Bounds.T;
                int position = 0;
                for (int z = block.Bounds.Z1; z <= block.Bounds.Z2; z++)
                {
                    TempVoxelStorage.WriteChannelData(block.Buffer, position, region, frame, z, chan);
                    position += twoDArea;

                    if (monitor.IsCanceled) return;

                    monitor.Worked();
                }
            }
        }


        /// <summary>
        /// Pre-smooths every split of every frame in parallel and writes each result plane into the
        /// temporary storage at the same frame and plane, relative to the temporary bounds. The
        /// monitor counts one unit per written plane.
        /// </summary>
        private void WriteAllToScope(Bounds4D usableBounds, RegionSplitter splitter, IProgressMonitor monitor)
        {
            monitor.BeginTask(usableBounds.SizeT * splitter.SplitCount * usableBounds.SizeZ);

            Bounds4D tempStorageBounds = TempVoxelStorage.GetUsableDataBoundsForChannel(InputChannel);

            int workAmountForT = usableBounds.SizeT * splitter.SplitCount;
            var properties = ProcessingPropertiesSmoothing;

            ParallelOptions parallelOptions = new ParallelOptions() { MaxDegreeOfParallelism = calnera.analysis.utils.Memory.AvailableProcessors() };
            // The loop runs over a flat index of frames times splits; e.g. with 4 splits, index 9
            // is frame 2 and split 1, before the temporary storage's first frame is added.
            Parallel.For(0, workAmountForT, parallelOptions, (workAmount, state) =>
            {
                int frame = workAmount / splitter.SplitCount;
                int split = workAmount % splitter.SplitCount;

                frame += tempStorageBounds.T1;

                ImageRegion region = splitter.GetSplit(split);
                Block block = new Block(region, frame, false);

                ProcessingBlock input = ReadBlock(InputStorage.GetUsableDataBoundsForChannel(InputChannel), block, properties, new NullProgressMonitor(monitor));
                ProcessingBlock output = VoxelDataLoader.InitOutputBlock(TempVoxelStorage, block, InputChannel);

                // A null input or a cancellation stops the loop, while a failed smoothing only
                // skips this piece and leaves its area of the temporary storage unwritten.
                if (input == null || monitor.IsCanceled)
                {
                    state.Break();
                    return; 
                }

                if (!Filter.RunPreSmoothing(input, output, new NullProgressMonitor(monitor)).IsOk)
                {
                    return; 
                }

                // Each output plane occupies one region area in the buffer, so plane z starts at
                // region2DSize * z.
                int region2DSize = block.Region.Width * block.Region.Height;
                for (int z = 0; z < output.Bounds.SizeZ; z++)
                {
                    TempVoxelStorage.WriteChannelData(output.Buffer, region2DSize * z, 
                        new Rectangle(region.Left, region.Top, block.Region.Width, block.Region.Height), 
                        frame - tempStorageBounds.T1, 
                        output.Bounds.Z1 + z - tempStorageBounds.Z1, 
                        InputChannel);

                    if (monitor.IsCanceled)
                    {
                        state.Break();
                        return; 
                    }

                    // Parallel workers report progress on the same monitor, so the call is
                    // serialized.
                    lock(monitor)
                        monitor.Worked();
                }
            });
        }

        /// <summary>
        /// For each frame and split, pre-smooths every plane and averages them into one plane,
        /// which is written at plane 0 of that frame (relative to the first used frame) in the
        /// temporary storage.
        /// </summary>
        private void AverageOverPlanes(Bounds4D usableBounds, RegionSplitter splitter, IProgressMonitor monitor)
        {
            int workAmountForT = usableBounds.SizeT * splitter.SplitCount;
            var properties = ProcessingPropertiesSmoothing;

            monitor.BeginTask(workAmountForT * usableBounds.SizeZ);
            for (int workAmount = 0; workAmount < workAmountForT; workAmount++)
            {
                int frame = workAmount / splitter.SplitCount;
                int split = workAmount % splitter.SplitCount;

                // Region
                ImageRegion region = splitter.GetSplit(split);

                uint stepsize = 1;
                // In preview the step doubles until five steps cover the stack; e.g. 12 planes
                // give step 4, so only planes whose absolute index is a multiple of 4 (0, 4, 8)
                // are used.
                if (CalculatePreview && usableBounds.SizeZ > 5)
                {
                    while (stepsize * 5u < usableBounds.SizeZ)
                        stepsize <<= 1;
                }

                m_averageFilter = new MultaryAvgImageToImageFilter(1);
                m_averageFilter.Initialize(InputStorage.Scope.PixelSize, InputStorage.Scope.PixelType);
                Bounds2D bounds = new objectstore.geometry.Bounds2D(region.Left, region.Top, region.Right, region.Bottom);
                m_averageFilter.BeginProcessing(new BlockBounds(InputStorage.Scope.PixelSize, bounds));

                ParallelOptions parallelOptions = new ParallelOptions() { MaxDegreeOfParallelism = calnera.analysis.utils.Memory.AvailableProcessors() };
                Parallel.For(usableBounds.Z1, usableBounds.Z2 + 1, parallelOptions, (plane) =>
                {
                    if (CalculatePreview && plane % stepsize != 0)
                        return;

                    // The input is read at the absolute frame, while the output block is allocated
                    // for the relative frame.
                    Block block = new Block(new ImageRegion(region.Left, region.Top, plane, region.Width, region.Height, 1), frame + usableBounds.T1, true);
                    Block blockT = new Block(new ImageRegion(region.Left, region.Top, plane, region.Width, region.Height, 1), frame, true);
                    ProcessingBlock input = ReadBlock(InputStorage.GetUsableDataBoundsForChannel(InputChannel), block, properties, new NullProgressMonitor());
                    ProcessingBlock output = VoxelDataLoader.InitOutputBlock(TempVoxelStorage, blockT, InputChannel);

                    if (input == null || monitor.IsCanceled)
                    {
                        return;
                    }

                    if (!Filter.RunPreSmoothing(input, output, new NullProgressMonitor(monitor)).IsOk)
                    {
                        return; 
                    }

                    // Every plane is moved to frame 0 and plane 0 so that the averaging filter
                    // adds all of them into the same position.
                    output.Bounds.T = 0;
                    output.Bounds.Z1 = 0;
                    output.Bounds.Z2 = 0;

                    lock (m_averageFilter)
                    {
                        m_averageFilter.ProcessBlock(output, new NullProgressMonitor(monitor));
                        monitor.Worked();
                    }
                });

                // On cancellation nothing is written for this or any later piece.
                if (monitor.IsCanceled)
                {
                    return;
                }

                Block blockT2 = new Block(new ImageRegion(region.Left, region.Top, 0, region.Width, region.Height, 1), frame, true);

                ProcessingBlock output2 = VoxelDataLoader.InitOutputBlock(TempVoxelStorage, blockT2, InputChannel);

                m_averageFilter.EndProcessing(output2, new NullProgressMonitor(monitor));

                // The averaged plane is moved to the relative frame before the write, which places
                // it where ReadBlockTempStorage reads it with plane index 0.
                output2.Bounds.T = frame;
                WriteBlockToTempVoxelStorage(output2, InputChannel, new NullProgressMonitor(monitor));
            }
        }

        /// <summary>
        /// For each split, which here spans the full used Z range, pre-smooths every frame and
        /// averages them into one stack, written at frame 0 of the temporary storage.
        /// </summary>
        private void AverageOverFrames(Bounds4D usableBounds, RegionSplitter splitter, IProgressMonitor monitor)
        {
            int workAmountForT = splitter.SplitCount;
            var properties = ProcessingPropertiesSmoothing;

            monitor.BeginTask(workAmountForT * usableBounds.SizeT);
            ParallelOptions parallelOptions = new ParallelOptions();
            parallelOptions.MaxDegreeOfParallelism = 1;

            for (int workAmount = 0; workAmount < workAmountForT; workAmount++)
            {                
                // Region
                ImageRegion region = splitter.GetSplit(workAmount);

                uint stepsize = 1;
                // The preview step doubles until five steps cover the frames, and selection uses
                // the absolute frame index; e.g. frames 0..9 give step 2 and use frames 0, 2, 4, 6
                // and 8.
                if (CalculatePreview && usableBounds.SizeT > 5)
                {
                    while (stepsize * 5u < usableBounds.SizeT)
                        stepsize <<= 1;
                }

                // The averaging bounds keep the split's Z range, so the average is taken plane by
                // plane across frames.
                var bounds = new BlockBounds(InputStorage.Scope.PixelSize, new Bounds2D(region.Left, region.Top, region.Right, region.Bottom));
                bounds.Z1 = region.Front;
                bounds.Z2 = region.Back;

                m_averageFilter = new MultaryAvgImageToImageFilter(1);
                m_averageFilter.Initialize(InputStorage.Scope.PixelSize, InputStorage.Scope.PixelType);
                m_averageFilter.BeginProcessing(bounds);

                ParallelOptions parallelOptionsAll = new ParallelOptions() { MaxDegreeOfParallelism = calnera.analysis.utils.Memory.AvailableProcessors() };
                Parallel.For(usableBounds.T1, usableBounds.T2 + 1, parallelOptionsAll, (frame) =>
                {
                    if (CalculatePreview && frame % stepsize != 0)
                        return;

                    Block block = new Block(region, frame, false);
                    ProcessingBlock input = ReadBlock(InputStorage.GetUsableDataBoundsForChannel(InputChannel), block, properties, new NullProgressMonitor());

                    if (input == null || monitor.IsCanceled)
                    {
                        return;
                    }

                    Block blockT = new Block(block.Region, frame, false);
                    ProcessingBlock output = VoxelDataLoader.InitOutputBlock(TempVoxelStorage, blockT, InputChannel);

                    if (!Filter.RunPreSmoothing(input, output, new NullProgressMonitor()).IsOk)
                    {
                        return; 
                    }

                    // Only the frame is reset; planes keep their Z so each plane is averaged with
                    // the same plane of the other frames.
                    output.Bounds.T = 0;

                    lock (m_averageFilter)
                    {
                        m_averageFilter.ProcessBlock(output, new NullProgressMonitor(monitor));
                        monitor.Worked();
                    }
                });

                if (monitor.IsCanceled)
                {
                    return;
                }

                Block block2 = new Block(new ImageRegion(region.Left, region.Top, region.Front, region.Width, region.Height, region.Depth), 0, false);
                ProcessingBlock output2 = VoxelDataLoader.InitOutputBlock(TempVoxelStorage, block2, InputChannel);

                m_averageFilter.EndProcessing(output2, new NullProgressMonitor(monitor));

                // Z is made relative to the first used plane; e.g. region Z 3..5 with usable Z1 =
                // 3 is written to planes 0..2.
                output2.Bounds.Z1 -= usableBounds.Z1;
                output2.Bounds.Z2 -= usableBounds.Z1;

                WriteBlockToTempVoxelStorage(output2, InputChannel, new NullProgressMonitor(monitor));
            }
        }

        /// <summary>
        /// For each split, pre-smooths every plane of every frame and averages them all into one
        /// plane, written at frame 0 and plane 0 of the temporary storage, which is where
        /// ReadBlockTempStorage reads in this mode.
        /// </summary>
        private void AverageOverFramesAndPlanes(Bounds4D usableBounds, RegionSplitter splitter, IProgressMonitor monitor)
        {
            monitor.BeginTask(splitter.SplitCount * usableBounds.SizeZ * usableBounds.SizeT);

            for (int split = 0; split < splitter.SplitCount; split++)
            {
                // Region
                ImageRegion region = splitter.GetSplit(split);

                int timesPlaneFrame = usableBounds.SizeZ * usableBounds.SizeT;

                var properties = ProcessingPropertiesSmoothing;

                uint stepsize = 1;
                // In preview the step doubles until twenty steps cover all plane-frame pairs; e.g.
                // 50 pairs give step 4, so 13 of the 50 work items are used.
                if (CalculatePreview && timesPlaneFrame > 20)
                {
                    while (stepsize * 20u < timesPlaneFrame)
                        stepsize <<= 1;
                }

                m_averageFilter = new MultaryAvgImageToImageFilter(1);
                m_averageFilter.Initialize(InputStorage.Scope.PixelSize, InputStorage.Scope.PixelType);
                m_averageFilter.BeginProcessing(new BlockBounds(InputStorage.Scope.PixelSize, new Bounds2D(region.Left, region.Top, region.Right, region.Bottom)));

                ParallelOptions parallelOptionsAll = new ParallelOptions() { MaxDegreeOfParallelism = calnera.analysis.utils.Memory.AvailableProcessors() };
                Parallel.For(0, timesPlaneFrame, parallelOptionsAll, (work, state) =>
                {
                    if (CalculatePreview && work % stepsize != 0)
                        return;

                    // The work index runs frame-fastest; e.g. with 3 frames, index 7 is frame 1 of
                    // plane 2, before the usable offsets are added.
                    int frame = work % usableBounds.SizeT;
                    int z = work / usableBounds.SizeT;

                    Block block = new Block(new ImageRegion(region.Left, region.Top, z + usableBounds.Z1, region.Width, region.Height, 1), frame + usableBounds.T1, true);
                    ProcessingBlock input = ReadBlock(InputStorage.GetUsableDataBoundsForChannel(InputChannel), block, properties, new NullProgressMonitor(monitor));

                    // Each output is allocated at plane 0 and frame 0 so that the averaging filter
                    // adds every plane and frame into the same position.
                    Block blockT = new Block(new ImageRegion(region.Left, region.Top, 0, region.Width, region.Height, 1), 0, true);
                    ProcessingBlock output = VoxelDataLoader.InitOutputBlock(TempVoxelStorage, blockT, InputChannel);

                    if (input == null || monitor.IsCanceled)
                    {
                        return;
                    }

                    if(!Filter.RunPreSmoothing(input, output, new NullProgressMonitor()).IsOk)
                    {
                        return; 
                    }

                    lock (m_averageFilter)
                    {
                        m_averageFilter.ProcessBlock(output, new NullProgressMonitor(monitor));
                        monitor.Worked();
                    }

                    // Breaking stops new iterations, but pieces already added to the average stay
                    // in the result written below.
                    if (monitor.IsCanceled)
                    {
                        state.Break();
                        return;
                    }
                });

                Block blockT2 = new Block(new ImageRegion(region.Left, region.Top, 0, region.Width, region.Height, 1), 0, true);
                ProcessingBlock output2 = VoxelDataLoader.InitOutputBlock(TempVoxelStorage, blockT2, InputChannel);

                m_averageFilter.EndProcessing(output2, new NullProgressMonitor(monitor));

                WriteBlockToTempVoxelStorage(output2, InputChannel, new NullProgressMonitor(monitor));
            }
        }


        #endregion
    }
}
