/*
 * Runs a plane-wise math filter over voxel blocks. Each Z plane, or each time frame when
 * MathOverTime is set, is paired with a reference plane that the chosen reference mode derives.
 * For every plane from Dim1 to Dim2, ProcessBlock loads the plane, keeps loaded planes in a plane
 * buffer, and builds or aggregates the reference. It then hands both to Process, which writes
 * output storage, or to Preview, which fills preview layers. PrepareBlocks must run before any
 * block and FinishBlocks releases the filter. In evaluation mode, driven by the static Evaluate,
 * blocks are sampled into float min/max aggregators, which PrepareFrame uses to seed factor
 * rescaling of non-float data.
 */
using System;
using System.Linq;
using calnera.analysis.binaryImageToImage.filters;
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.strategies;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preferences;
using calnera.analysis.preview;
using calnera.analysis.runner;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;
using System.Runtime;

namespace calnera.analysis.binaryImageToImage.processing
{
    public class PlaneFrameProcessor: BaseProcessor
    {
        /// <summary>
        /// Does the per-plane math, reference aggregation and preview. Its RescaleType decides
        /// whether PrepareFrame needs an evaluation pass.
        /// </summary>
        public PlaneFrameMathFilter Filter;

        /// <summary>
        /// Source of every plane read. Its cropped bounds are also the origin from which WriteBlock
        /// translates coordinates into OutputStorage.
        /// </summary>
        public VoxelStorage InputStorage;
        /// <summary>
        /// May be null. InitOutputBlock then falls back to InputStorage, and WriteBlock skips
        /// writing and only gathers min/max.
        /// </summary>
        public VoxelStorage OutputStorage;
        public ChannelIdentifier InputChannel;
        public ChannelIdentifier OutputChannel;

        /// <summary>
        /// When set, ProcessBlock routes each plane to Preview instead of Process, and the results
        /// land in PreviewResult.
        /// </summary>
        public bool CalculatePreview;
        public PreviewResult PreviewResult;
       
        /// <summary>
        /// When not null, WriteBlock gathers min/max of every written block. Evaluate creates a
        /// Float32 gatherer to match the float blocks used in evaluation mode.
        /// </summary>
        public MinMaxGatherer MinMaxGatherer;
        /// <summary>
        /// One aggregator per evaluation intensity mode. Process adds each plane's extrema to the
        /// aggregator matching the input plane's mode, and Evaluate later merges them.
        /// </summary>
        public ExtremaAggregator NormalAggregator;
        public ExtremaAggregator LowAggregator;
        public ExtremaAggregator NoneAggregator;

        /// <summary>
        /// Captured in PrepareBlocks, so Preview depends on PrepareBlocks having run first.
        /// </summary>
        private PreviewLayerDescription[] m_previewLayerDescriptions;

        public bool EvaluationMode;
        /// <summary>
        /// Voxels counted so far in evaluation mode. It is reset per frame in PrepareFrame and
        /// compared with RequiredVolume to skip further blocks.
        /// </summary>
        private long m_evaluatedVolume;

        /// <summary>
        /// A plane adds to m_evaluatedVolume only when this mode is greater than or equal to the
        /// plane's mode, so the enum order matters.
        /// </summary>
        public EvaluationIntensityMode LowIntensityMode = EvaluationIntensityMode.None;
        /// <summary>
        /// Defaults to the largest long, so outside evaluation the volume limit in ProcessBlock is
        /// never reached. Evaluate replaces it.
        /// </summary>
        public long RequiredVolume = long.MaxValue;

        /// <summary>
        /// When true, the walked index d is a time frame instead of a Z plane, and all plane bounds
        /// checks use T instead of Z.
        /// </summary>
        public bool MathOverTime 
        { 
            get;
            set;
        }

        public ReferenceType Reference
        {
            get;
            set;
        }

        /// <summary>
        /// Meaning depends on Reference. Relative uses plane d minus the offset. Absolute uses a
        /// 1-based plane number (offset 1 is the first usable plane). AbsoluteAverage uses the
        /// count of leading planes. MovingAverage uses the window length minus one.
        /// </summary>
        public int ReferenceOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Dim1 and Dim2 are the inclusive plane range walked for every block, as Z indices or
        /// frame indices.
        /// </summary>
        public int Dim1
        {
            get;
            set;
        }

        public int Dim2
        {
            get;
            set;
        }

        public override double RequiredSubsetAmount => RequiredVolume;
        public override ProcessingProperties ProcessingProperties
        {
            get
            {
                var properties = new ProcessingProperties(Filter.ProcessingProperties(InputStorage.Extent.PixelSize, InputStorage.Extent.PixelType));

                int typeSizeInBytes = InputStorage.Extent.PixelType
                                                  .Info()
                                                  .SizeInBytes;

                // Adds bytes per voxel for reference planes held during processing. For example,
                // UInt16 (2 bytes) with Relative offset -3 adds 2 × 4 = 8. Absolute adds 2 × 2 =
                // 4. MovingAverage with offset 2 adds 2 × 4 = 8.
                switch (Reference)
                {
                    case ReferenceType.Relative:
                        properties.OverallVoxelSizeDuringProcessing += typeSizeInBytes * (Math.Abs(ReferenceOffset) + 1);
                        break;

                    case ReferenceType.Absolute:
                        properties.OverallVoxelSizeDuringProcessing += typeSizeInBytes * 2;
                        break;

                    case ReferenceType.MovingAverage:
                        properties.OverallVoxelSizeDuringProcessing += typeSizeInBytes * (ReferenceOffset + 2);
                        break;

                    case ReferenceType.AbsoluteAverage:
                        properties.OverallVoxelSizeDuringProcessing += typeSizeInBytes * (ReferenceOffset + 1);
                        break;
                }
                return properties;
            }
        }

        public override double RequiredWorkAmount(Extent extent, int step)
        {
            // This is the case in which PrepareFrame runs an evaluation: factor rescaling of
            // non-float data. For step 2, that case reports SeedLoadingComplexity. Every other
            // case defers to the filter.
            if (step == 2 &&
                Filter.RescaleType == RescaleType.ByFactor &&
                extent.PixelType != PixelType.Float32)
            {
                return SeedLoadingComplexity;
            }

            return Filter.RequiredWorkAmount(extent, step);
        }

        public override OperationResult PrepareFrame(Extent extent, int frame, IProgressMonitor monitor)
        {
            if (EvaluationMode)
            {
                // The counter restarts each frame, so the required sample volume is collected per
                // frame.
                m_evaluatedVolume = 0;
                return OperationResult.Ok();
            }

            // Only factor rescaling of non-float data needs input extrema. All other combinations
            // skip the evaluation pass.
            if (Filter.RescaleType != RescaleType.ByFactor ||
                extent.PixelType == PixelType.Float32)
            {
                return OperationResult.Ok();
            }

            // The nested processor repeats the same reference math with rescaling off. Without
            // OutputStorage, its WriteBlock writes nothing and only gathers min/max of the
            // unscaled filter output. Evaluate fills in its evaluation fields.
            var processor = new PlaneFrameProcessor
            {
                Reference = Reference,
                ReferenceOffset = ReferenceOffset,
                MathOverTime = MathOverTime,
                InputChannel = InputChannel,
                OutputChannel = InputChannel,
                Dim1 = Dim1,
                Dim2 = Dim2,
            };

            processor.Filter = new PlaneFrameMathFilter()
            {
                CalculationType = Filter.CalculationType,
                RescaleType = RescaleType.None
            };

            var request = new EvaluationRequest(InputStorage, InputChannel, frame, false);
            request.EvaluationFlags = ProcessingFlags;
            if(MathOverTime)
            {
                // Over time, the nested processor walks only the current frame as its single
                // plane.
                processor.Dim1 = processor.Dim2 =
                    frame;
            }
            var evaluation = Evaluate(processor, request, monitor);
            // The evaluated extrema seed the filter's factor rescaling for this frame.
            Filter.PrepareFrame(evaluation);

            return monitor.Result();
        }

        public override OperationResult PrepareBlocks(Block[,,] blocks, IProgressMonitor monitor)
        {
            // Thread count and filter initialisation are set once per block run, and FinishBlocks
            // undoes them.
            Filter.MaximumNumberOfThreads = GetAvailableNumberOfThreadsPerBlock();
            Filter.Initialize(InputStorage.Extent.PixelSize, InputStorage.Extent.PixelType);

            m_previewLayerDescriptions = Filter.PreviewLayerDescriptions;
            return monitor.Result();
        }

        public override OperationResult ProcessBlock(Block block, IProgressMonitor monitor)
        {
            // Once the sampled volume exceeds RequiredVolume, the remaining blocks return Ok
            // without loading any data.
            if (EvaluationMode &&
                m_evaluatedVolume > RequiredVolume)
            {
                return OperationResult.Ok();
            }
            if (CalculatePreview)
            {
                return ProcessBlock(block, monitor, Preview);
            }
            return ProcessBlock(block, monitor, Process);
        }

        /// <summary>
        /// Core plane walk shared by processing and preview. The executor receives the block, plane
        /// index, input plane and aggregated reference (which may be null) and reports into the
        /// same monitor.
        /// </summary>
        protected OperationResult ProcessBlock(Block block, IProgressMonitor monitor, Func<Block, int, ProcessingBlock, ProcessingBlock, IProgressMonitor, OperationResult> executor)
        {
            var availableBounds = InputStorage.GetUsableDataBoundsForChannel(InputChannel);
            // Each plane is budgeted 10 units: 1 to read the input, 1 shared by the reference
            // reads, 2 to aggregate, then 5 for the filter and 1 to write or preview. When the
            // reference list is unchanged, the reference read and aggregation units are not
            // reported.
            monitor.BeginTask("Process block", 10 * (Dim2 - Dim1 + 1));
            // Plane cache keyed by plane index. MaxBufferCount is set from the number of planes
            // each mode references. For example, MovingAverage with offset 2 gives 3, and Relative
            // with offset -1 gives 2.
            var bufferSize = new VoxelDataBuffer<int>();

            switch (Reference)
            {
                case ReferenceType.Absolute:
                    bufferSize.MaxBufferCount = 1;
                    break;

                case ReferenceType.AbsoluteAverage:
                    bufferSize.MaxBufferCount = ReferenceOffset;
                    break;

                case ReferenceType.MovingAverage:
                    bufferSize.MaxBufferCount = ReferenceOffset + 1;
                    break;

                default:
                    bufferSize.MaxBufferCount = Math.Abs(ReferenceOffset) + 1;
                    break;
            }


            ProcessingBlock inputPlaneBlock;

            // List of image frame which shall be used as reference
            int[] referenceCalculationList = new int[] { };

            // Absolute and AbsoluteAverage references are fixed for the whole block, so their list
            // is built once here. For example, with Z1 = 0 and offset 3, Absolute uses plane 2 and
            // AbsoluteAverage uses 0, 1, 2. Relative and MovingAverage are rebuilt per plane, and
            // any other mode keeps an empty list, giving a null reference.
            switch (Reference)
            {
                case ReferenceType.Absolute:
                    if (MathOverTime)
                    {
                        referenceCalculationList = new int[] { availableBounds.T1 + ReferenceOffset - 1 };
                    }
                    else
                    {
                        referenceCalculationList = new int[] { availableBounds.Z1 + ReferenceOffset - 1 };
                    }
                    break;

                case ReferenceType.AbsoluteAverage:
                    if (MathOverTime)
                    {
                        referenceCalculationList = Enumerable.Range(availableBounds.T1, ReferenceOffset).ToArray();
                    }
                    else
                    {
                        referenceCalculationList = Enumerable.Range(availableBounds.Z1, ReferenceOffset).ToArray();
                    }
                    break;
            }

            // Aggregated Reference Block of last run
            ProcessingBlock referenceBlock = null;

            // List of plane index for aggregated reference block of last run
            int[] lastAggregatedReferenceCalculationList = new int[]  { };

            var result = OperationResult.Ok();

            for (int d = Dim1; d <= Dim2; d++)
            {
                // check if curent plane is already aggregated calulcate reference block
                if (bufferSize.TryGet(d, out inputPlaneBlock) == false)
                {
                    // Read curent plane
                    inputPlaneBlock = ReadBlock(InputStorage, availableBounds, block, d, new SubProgressMonitor(monitor, 1.0));

                    // Check if loading as canceled
                    if (inputPlaneBlock == null ||
                        monitor.IsCanceled)
                    {
                        // ReadBlock returns null for a plane outside the usable bounds, and that
                        // ends the block with a Canceled result just like a user cancel.
                        return OperationResult.Canceled();
                    }

                    // Storing the plane lets the reference lookups below, and later planes, reuse
                    // it without rereading.
                    bufferSize.Add(d, inputPlaneBlock);
                }
                else
                {
                    // A cached plane still reports its one read unit, so the progress total stays
                    // consistent.
                    monitor.Worked();
                }

                switch (Reference)
                {
                    case ReferenceType.Relative:
                        // For example, d = 5 with offset 1 references plane 4. A negative offset
                        // references a later plane.
                        referenceCalculationList = new int[] { d - ReferenceOffset };
                        break;

                    case ReferenceType.MovingAverage:
                        // For example, d = 5 with offset 2 gives planes 3, 4, 5, a window ending
                        // at the current plane.
                        referenceCalculationList = Enumerable.Range(d - ReferenceOffset, ReferenceOffset + 1).ToArray();
                        break;
                }

                // Reading and aggregation are redone only when the reference list changes. Fixed
                // modes therefore aggregate once per block and reuse referenceBlock for every
                // later plane.
                if (referenceCalculationList.SequenceEqual(lastAggregatedReferenceCalculationList) == false)
                {
                    // calulcate weighted division
                    double step = 1.0 / referenceCalculationList.Length;

                    // read planes references for current frame
                    var referenceBlocks =
                        referenceCalculationList.Select(referenceD =>
                        {
                            // step spreads the single reference-read unit over the list. For
                            // example, three planes report 1/3 each.
                            ProcessingBlock refBlock;
                            if (bufferSize.TryGet(referenceD, out refBlock))
                            {
                                monitor.Worked(step);
                                return refBlock;
                            }
                            // Out-of-bounds references come back null and are dropped by the Where
                            // below. For example, Relative at d = Z1 with offset 1 yields no
                            // reference planes.
                            refBlock = ReadBlock(InputStorage, availableBounds, block, referenceD, new SubProgressMonitor(monitor, step));

                            bufferSize.Add(referenceD, refBlock);
                            return refBlock;
                        }).Where(refBlock => refBlock != null).Select(refBlock =>
                        {
                            if (MathOverTime) // in time we only get the plane it self as reference
                            {
                                return refBlock;
                            }

                            // For Z math, the wrapper shares the reference buffer and pixel type
                            // but gets Z bounds of the current plane d, so the filter sees it
                            // aligned with the input plane.
                            var planeBlock = new ProcessingBlock
                            {
                                Bounds = refBlock.Bounds,
                                Buffer = refBlock.Buffer,
                                Type = refBlock.Type
                            };
                            planeBlock.Bounds.Z1 = d;
                            planeBlock.Bounds.Z2 = d;
                            return planeBlock;
                        })
                        .ToArray();
                    if (monitor.IsCanceled)
                    {
                        return result + OperationResult.Canceled();
                    }

                    // aggregate reference planes
                    if (referenceBlocks.Length == 0)
                    {
                        referenceBlock = null;

                        // set work os as correspond to aggregated reference blocks
                        monitor.Worked(2);
                    }
                    else if (referenceBlocks.Length == 1)
                    {
                        referenceBlock = referenceBlocks[0];
                        // set work os as correspond to aggregated reference blocks
                        monitor.Worked(2);
                    }
                    else
                    {
                        // create new array to bould aggregated reference block
                        Array referenceData;
                        // The aggregate buffer takes the pixel type and volume of the first
                        // reference plane. Only the four listed types are supported, and any other
                        // type throws.
                        switch (referenceBlocks[0].Type)
                        {
                            case PixelType.UInt8:
                                referenceData = new byte[referenceBlocks[0].Volume];
                                break;
                            case PixelType.UInt16:
                                referenceData = new ushort[referenceBlocks[0].Volume];
                                break;
                            case PixelType.UInt32:
                                referenceData = new UInt32[referenceBlocks[0].Volume];
                                break;
                            case PixelType.Float32:
                                referenceData = new float[referenceBlocks[0].Volume];
                                break;
                            default:
                                throw new Exception("Invalid pixel type");
                        }

                        referenceBlock = new ProcessingBlock
                        {
                            Bounds = referenceBlocks[0].Bounds,
                            Buffer = referenceData,
                            Type = referenceBlocks[0].Type
                        };

                        // The filter combines all reference planes into referenceBlock. A failed
                        // result stops the block immediately.
                        result += Filter.Aggregate(referenceBlocks, referenceBlock, new SubProgressMonitor(monitor, 2));

                        if (result.IsOk == false)
                        {
                            return result;
                        }
                    }

                    // save last reference calculation index
                    lastAggregatedReferenceCalculationList = referenceCalculationList;
                }

                if (monitor.IsCanceled)
                {
                    return result + OperationResult.Canceled();
                }

                // Runs Process or Preview for this plane. Results accumulate, so earlier warnings
                // survive until the end.
                result += executor(block, d, inputPlaneBlock, referenceBlock, monitor);

                if (result.IsOk == false)
                {
                    return result;
                }
            }
            return result + monitor.Result();
        }

        protected OperationResult Process(Block block, int d, ProcessingBlock input, ProcessingBlock reference, IProgressMonitor monitor)
        {
            var output = InitOutputBlock(block, d);
            var result = OperationResult.Ok();

            // Estimates peak managed memory as bytes per voxel times plane volume and registers it
            // with the GC. For example, 8 bytes × 1,000,000 voxels gives 8,000,000 bytes, which is
            // removed again in finally.
            long peakMemory = ProcessingProperties.OverallVoxelSizeDuringProcessing * input.Volume;
            GC.Collect();
            GC.AddMemoryPressure(peakMemory);
            try
            {
                if (EvaluationMode)
                {
                    // Evaluation works on float copies so the extrema match the Float32
                    // MinMaxGatherer. Clearing the gatherer makes the extrema read below cover
                    // only this plane.
                    input = input.ToFloatBlock();
                    reference = reference?.ToFloatBlock();
                    output = output.ToFloatBlock();

                    MinMaxGatherer.Clear();
                }

                result += Filter.Run(
                    input,
                    reference,
                    output,
                    new SubProgressMonitor(monitor, 5)
                );

                if (result.IsOk != true)
                {
                    return result;
                }

                // WriteBlock also feeds MinMaxGatherer, which is why the min/max is read after the
                // write.
                WriteBlock(InputStorage, OutputStorage, output, new SubProgressMonitor(monitor, 1));

                if (EvaluationMode)
                {
                    var minmax = MinMaxGatherer.GetMinMaxForChannel(OutputChannel); 
                    // The input plane's intensity mode chooses which aggregator receives this
                    // plane's extrema, weighted by its voxel count.
                    var mode = ImageEvaluatorUtil.GetSuitableEvaluationMode(input);
                    switch (mode)
                    {
                        case EvaluationIntensityMode.Normal:
                            NormalAggregator.Aggregate(minmax, input.Volume);
                            break;
                        case EvaluationIntensityMode.Low:
                            LowAggregator.Aggregate(minmax, input.Volume);
                            break;
                        case EvaluationIntensityMode.None:
                            NoneAggregator.Aggregate(minmax, input.Volume);
                            break;
                    }
                    // Only planes whose mode does not exceed LowIntensityMode in enum order count
                    // toward the volume that stops further sampling.
                    if(LowIntensityMode >= mode)
                        m_evaluatedVolume += input.Volume;
                }
            }
            finally
            {
                // Keeps the buffers reachable until the registered memory pressure is removed.
                GC.KeepAlive(input);
                GC.KeepAlive(output);
                GC.RemoveMemoryPressure(peakMemory);
            }

            return result;
        }

        protected OperationResult Preview(Block block, int d, ProcessingBlock input, ProcessingBlock reference, IProgressMonitor monitor)
        {
            // Allocates one output layer per preview layer description captured in PrepareBlocks.
            var output = InitPreviewBlock(block, d, m_previewLayerDescriptions.Length);

            long peakMemory = ProcessingProperties.OverallVoxelSizeDuringProcessing * input.Volume;
            GC.Collect();
            GC.AddMemoryPressure(peakMemory);
            try
            {
                var result = Filter.RunPreview(
                    input,
                    reference,
                    output,
                    new SubProgressMonitor(monitor, 5)
                );

                if (result.IsOk != true)
                {
                    return result;
                }

                // Copies the filter's layers into PreviewResult under the input channel, using the
                // captured layer descriptions.
                ProcessingPreviewUtils.WriteIntoPreviewBlock(
                    PreviewResult,
                    InputChannel,
                    m_previewLayerDescriptions,
                    output,
                    new SubProgressMonitor(monitor, 1)
                );

                return result;
            }
            finally
            {
                GC.KeepAlive(input);
                GC.KeepAlive(output);
                GC.RemoveMemoryPressure(peakMemory);
            }
        }

        /// <summary>
        /// Loads one plane of the block, or returns null when d lies outside the usable T or Z
        /// bounds. The monitor is marked done in that case so progress still advances.
        /// </summary>
        protected ProcessingBlock ReadBlock(VoxelStorage inputStorage, Bounds4D availableBounds, Block block, int d, IProgressMonitor monitor)
        {
            // check if plane exists
            if (MathOverTime)
            {
                if (d < availableBounds.T1 || availableBounds.T2 < d)
                {
                    monitor.Done();
                    return null;
                }
            }
            else
            {
                if (d < availableBounds.Z1 || availableBounds.Z2 < d)
                {
                    monitor.Done();
                    return null;
                }
            }

            Block inputPlaneBlock;

            // A time plane keeps the block's region at frame d. A Z plane is the same XY region,
            // one voxel deep at depth d, in the block's own frame.
            if (MathOverTime)
            {
                // get time plane
                inputPlaneBlock = new Block(block.Region, d, block.PerformPlaneWise);
            }
            else
            {
                // get z plane
                inputPlaneBlock = new Block(new ImageRegion(block.Region.Left, block.Region.Top, d, block.Region.Width, block.Region.Height, 1), block.Frame, block.PerformPlaneWise);
            }

            // The data is read from InputStorage, within the usable bounds, using the same
            // processing properties as the memory estimate.
            return VoxelDataLoader.ReadBlock(InputStorage, new Bounds4D?(availableBounds), inputPlaneBlock, InputChannel, ProcessingProperties, monitor);
        }

        /// <summary>
        /// Builds the output buffer with the same plane geometry as ReadBlock. When OutputStorage
        /// is null, the buffer is built against InputStorage.
        /// </summary>
        protected ProcessingBlock InitOutputBlock(Block block, int d)
        {
            Block inputPlaneBlock;
            if (MathOverTime)
            {
                // get time plane
                inputPlaneBlock = new Block(block.Region, d, block.PerformPlaneWise);
            }
            else
            {
                // get z plane
                inputPlaneBlock = new Block(new ImageRegion(block.Region.Left, block.Region.Top, d, block.Region.Width, block.Region.Height, 1), block.Frame, block.PerformPlaneWise);
            }

            return VoxelDataLoader.InitOutputBlock(OutputStorage ?? InputStorage, inputPlaneBlock, OutputChannel);
        }

        /// <summary>
        /// Same plane geometry as ReadBlock, with previewLayerCount layers for the preview filter
        /// output.
        /// </summary>
        protected IntermediateBlock InitPreviewBlock(Block block, int d, int previewLayerCount)
        {
            Block inputPlaneBlock;
            if (MathOverTime)
            {
                // get time plane
                inputPlaneBlock = new Block(block.Region, d, block.PerformPlaneWise);
            }
            else
            {
                // get z plane
                inputPlaneBlock = new Block(new ImageRegion(block.Region.Left, block.Region.Top, d, block.Region.Width, block.Region.Height, 1), block.Frame, block.PerformPlaneWise);
            }

            return VoxelDataLoader.InitPreviewBlock(InputStorage, inputPlaneBlock, OutputChannel, previewLayerCount);
        }

        /// <summary>
        /// Writes a processed block into the output storage and gathers min/max. Progress counts
        /// one unit per Z slice for each of the two steps that applies.
        /// </summary>
        protected void WriteBlock(VoxelStorage inputStorage, VoxelStorage outputStorage, ProcessingBlock block, IProgressMonitor monitor)
        {
            int progressSteps = 0;
            if (outputStorage != null)
            {
                progressSteps++;
            }

            if (MinMaxGatherer != null)
            {
                progressSteps++;
            }

            monitor.BeginTask("Writing planes", progressSteps * block.Bounds.SizeZ);

            if (outputStorage != null)
            {
                // calucalte offset in a comparable absolut range
                int leftOffset = outputStorage.Extent.CroppedBounds.X1 - inputStorage.Extent.CroppedBounds.X1;
                int topOffset = outputStorage.Extent.CroppedBounds.Y1 - inputStorage.Extent.CroppedBounds.Y1;
                int zOffset = outputStorage.Extent.CroppedBounds.Z1 - inputStorage.Extent.CroppedBounds.Z1;
                int tOffset = outputStorage.Extent.CroppedBounds.T1 - inputStorage.Extent.CroppedBounds.T1;

                var region = new System.Drawing.Rectangle(block.Bounds.X1 + leftOffset, block.Bounds.Y1 + topOffset, block.Bounds.SizeX, block.Bounds.SizeY);
                int planeVolume = block.Bounds.SizeX * block.Bounds.SizeY;

                var availableOutputBounds = outputStorage.GetUsableDataBoundsForChannel(OutputChannel);
                int timeIndex = block.Bounds.T + tOffset;

                int offset = 0;
                // Slices outside the output's usable Z range are skipped, but offset still
                // advances by one plane volume so later slices stay aligned in the buffer.
                for (int z = block.Bounds.Z1 + zOffset; z <= block.Bounds.Z2 + zOffset; z++)
                {
                    if (z >= availableOutputBounds.Z1 && z <= availableOutputBounds.Z2)
                    {
                        outputStorage.WriteChannelData(block.Buffer, offset, region, timeIndex, z, OutputChannel);
                    }

                    offset += planeVolume;

                    if (monitor.IsCanceled)
                    {
                        // Cancelling during the write returns before the min/max gathering runs.
                        return;
                    }

                    monitor.Worked();
                }
            }

            if (MinMaxGatherer != null)
            {
                MinMaxGatherer.Gather(block, OutputChannel, new SubProgressMonitor(monitor, block.Bounds.SizeZ));
            }
        }

        public override OperationResult FinishBlocks(Block[,,] blocks, bool cleanUpOnly, IProgressMonitor monitor)
        {
            // Releases what PrepareBlocks initialised, and -1 clears the per-block thread limit.
            Filter.Release();
            Filter.MaximumNumberOfThreads = -1;
            return monitor.Result();
        }

        /// <summary>
        /// Samples a frame and returns its intensity extrema. It turns the given processor into an
        /// evaluation processor and runs it over a spiral tiling. It then decides how far to fall
        /// back from normal to lower-intensity samples, using how many voxels each aggregator
        /// collected.
        /// </summary>
        public static Extrema[] Evaluate(PlaneFrameProcessor processor, EvaluationRequest request, IProgressMonitor monitor)
        {
            var strategy = new SpiralStrategy
            {
                PerformPlaneWise = request.EvaluationFlags.HasFlag(ProcessingFlags.PlaneWise)
            };

            // The request's settings supply the sample volume, tile width and the intensity mode
            // allowed to count toward that volume.
            request.DetermineEvaluationSettings(out var requiredVolume, out var maxTileWidth, out var lowIntensityMode);

            strategy.MaxTileWidth = maxTileWidth;
            processor.InputStorage = request.Storage;
            processor.EvaluationMode = true;
            processor.RequiredVolume = requiredVolume;
            processor.LowIntensityMode = lowIntensityMode;
            processor.MinMaxGatherer = new MinMaxGatherer(request.Extent.PixelSize, PixelType.Float32);
            processor.NormalAggregator = new ExtremaAggregator();
            processor.LowAggregator = new ExtremaAggregator();
            processor.NoneAggregator = new ExtremaAggregator();

            strategy.Run(processor, request.Extent, request.EvaluationFlags, monitor);

            // The minimum volume for falling back to None comes from the Fast scenario, not from
            // the request's own settings.
            EvaluationRequest.DetermineEvaluationSettings(request.Extent, EvaluationScenario.Fast, out var minimumVolume, out _, out var maxLowIntensityMode);

            var mode = processor.LowIntensityMode;
            // Normal falls back to Low when normal planes alone did not reach the required volume.
            if (mode == EvaluationIntensityMode.Normal &&
                processor.NormalAggregator.GetVoxelCount() < processor.RequiredVolume)
            {
                mode = EvaluationIntensityMode.Low;
            }

            // Low falls further to None when normal and low planes together stay below the Fast
            // minimum.
            if (mode == EvaluationIntensityMode.Low &&
                processor.NormalAggregator.GetVoxelCount() + processor.LowAggregator.GetVoxelCount() < minimumVolume)
            {
                mode = EvaluationIntensityMode.None;
            }

            // Lower-intensity extrema are merged into the normal aggregator according to the
            // chosen mode, each weighted by its voxel count.
            if (mode >= EvaluationIntensityMode.Low &&
                processor.LowAggregator.GetVoxelCount() > 0)
            {
                processor.NormalAggregator.Aggregate(processor.LowAggregator.GetEvaluation(), processor.LowAggregator.GetVoxelCount());
            }

            if (mode >= EvaluationIntensityMode.None &&
                processor.NoneAggregator.GetVoxelCount() > 0)
            {
                processor.NormalAggregator.Aggregate(processor.NoneAggregator.GetEvaluation(), processor.NoneAggregator.GetVoxelCount());
            }

            // With no sampled voxels at all, a single default Extrema is returned, so callers
            // always receive a non-empty array.
            var evaluation = processor.NormalAggregator.GetVoxelCount() > 0 ? processor.NormalAggregator.GetEvaluation() : new[]
            {
                new Extrema()
            };

            processor.MinMaxGatherer.Release();

            return evaluation;
        }
    }
}
