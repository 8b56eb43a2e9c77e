/*
 * Segments image data with a Cellpose ONNX model block by block and turns the resulting masks into
 * stored objects. Prepare fills a per-channel, per-frame cache of quantile-based intensity
 * extrema, then creates the inference session and image-processing device. PrepareBlocks swaps
 * each block for a CellposeBlock whose regions are scaled into output-storage coordinates and
 * paired with a SegmentationBlock, all sharing one object-creator request. ProcessBlocks streams
 * blocks through a read, infer, postprocess and publish pipeline; publishing emits only objects
 * clear of the block's inner region edges and keeps the rest on the block for FinishFrame to merge
 * and publish. ProcessBlocks needs Prepare first, FinishFrame needs PrepareBlocks first, and
 * Finish releases the devices.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.operations.cellpose;
using calnera.analysis.operations.dl;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.filters;
using calnera.analysis.segmentation.mergers;
using calnera.analysis.segmentation.mergers.overlapcalculators;
using calnera.analysis.segmentation.publishers;
using calnera.analysis.segmentation.strategies;
using calnera.analysis.utils;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using Microsoft.ML.OnnxRuntime;
using calnera.objectstore;
using calnera.objectstore.regionmask;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;
using ProducerConsumer;

namespace AnalysisOperations.DL.Cellpose;

internal class CellposeSegmentationProcessor : BaseProcessor, IPullProcessor
{
    // Always offer a single work unit for publishing so it will always be done
    private const int PublishingWorkUnit = 1;

    private readonly CellposeSettings m_settings;
    private readonly ValidatedCellposeInferenceInfo m_inferenceInfo;
    private readonly SegmentationInput m_input;
    private readonly ObjectPublisher m_publisher;

    /// <summary>
    /// Second input that reads from the output storage's voxel storage, with the working extent
    /// zoomed into output coordinates; through m_objectCreatorRequest it is shared by every
    /// SegmentationBlock and is also the request passed to filtering and finalizing.
    /// </summary>
    private readonly SegmentationInput m_objectCreatorInput;
    private readonly SegmentationRequest m_objectCreatorRequest;
    private readonly ObjectCreator m_objectCreator;
    private readonly ObjectFilter m_objectFilter;

    /// <summary>
    /// Static so the values can be read without an instance; the instance property below returns a
    /// copy built from the same values.
    /// </summary>
    public static ProcessingProperties GetProcessingProperties()
    {
        return new ProcessingProperties
        {
            MaximumVoxelSizeDuringProcessing = 12,
            OverallVoxelSizeDuringProcessing = 36,
        };
    }

    public override ProcessingProperties ProcessingProperties { get; } = GetProcessingProperties();

    private ILogger m_logger;

    // If NULL the device has been destroyed/disposed.
    private CellPoseComputationDevices? m_computationDevices;

    /// <summary>
    /// Null until PrepareBlocks runs; it has the same layout as the block grid, so index [x, y, z]
    /// pairs with the CellposeBlock at that index, and FinishFrame merges across it.
    /// </summary>
    private SegmentationBlock[,,]? m_segmentationBlocks;

    public CellposeSegmentationProcessor(
        CellposeSettings settings,
        ValidatedCellposeInferenceInfo inferenceInfo,
        SegmentationInput input,
        ObjectPublisher publisher,
        ILogger logger)
    {
        m_settings = settings;
        m_inferenceInfo = inferenceInfo;
        m_input = input;
        m_publisher = publisher;
        m_logger = logger;

        // Ratios of output to input size per axis, e.g. input 1000 wide and output 500 wide gives
        // scale X 0.5; ScaleBlock recomputes the same ratios for each block.
        Extent inputExtent = m_input.InputVoxelStorage.Extent;
        Extent outputExtent = m_input.OutputObjectStorage.Extent;

        double globalScaleX = (double)outputExtent.CompleteBounds.SizeX / inputExtent.CompleteBounds.SizeX;
        double globalScaleY = (double)outputExtent.CompleteBounds.SizeY / inputExtent.CompleteBounds.SizeY;
        double globalScaleZ = (double)outputExtent.CompleteBounds.SizeZ / inputExtent.CompleteBounds.SizeZ;

        m_objectCreatorInput = new SegmentationInput
        {
            InputVoxelStorage = m_input.OutputObjectStorage.VoxelStorage,
            OutputObjectStorage = m_input.OutputObjectStorage,
            WorkingExtent = m_input.WorkingExtent.Zoom(globalScaleX, globalScaleY, globalScaleZ),
            PreviewResult = m_input.PreviewResult,
            CalculatePreview = m_input.CalculatePreview
        };

        m_objectCreatorRequest = new SegmentationRequest
        {
            Input = m_objectCreatorInput,
        };

        // Empty masks are kept, and holes are allowed or closed according to the settings; the
        // same creator is handed to the runner and used again in PublishObjects.
        m_objectCreator = new SegmentObjectCreator { MaintainEmptyMasks = true, AllowHoles = m_settings.AllowHoles };
        
        // The upper bound is infinite, so when active this filter only drops objects smaller than
        // the configured minimum size, in the unit type taken from settings.
        m_objectFilter = new ActiveSizeFilter
        {
            Active = m_settings.MinSizeFilterActive,
            Size = new UnitRangeSetting { LowerValue = m_settings.MinSize.Value, UpperValue = double.PositiveInfinity, Type = m_settings.MinSize.Type },
        };
    }

    public override OperationResult Prepare(Extent extent, IProgressMonitor monitor)
    {
        // A closed storage is treated like a missing one, since every later step reads voxels from
        // it.
        if (m_input.InputVoxelStorage == null || m_input.InputVoxelStorage.IsClosed)
        {
            return OperationResult.Error(message: "Missing voxel storage");
        }

        if (m_input.InputChannels == null)
        {
            return OperationResult.Error(message: "Missing channels");
        }

        // The inference metadata carries its own status from validation; an error there is passed
        // on before any work or device is created.
        OperationResult inferenceInitializeInfoStatus = m_inferenceInfo.Metadata.ResultStatus;
        if (inferenceInitializeInfoStatus.IsError)
        {
            return OperationResult.Error(message: inferenceInitializeInfoStatus.Message);
        }

        monitor.BeginTask(2);

        OperationResult result;
        string modelPath = m_settings.ModelFilePath;

        try
        {
            // The sub-monitor takes both units begun above, so histogram calculation accounts for
            // all of Prepare's progress.
            SubProgressMonitor innerMonitor = new(monitor, 2, SubProgressMonitorStyles.AutoDone);
            result = CalculateHistogramInfo(extent, innerMonitor);

            // For previews the progress is cleared back to zero and relabelled after the
            // histograms finish.
            if (m_input.CalculatePreview)
            {
                monitor.SetWorkDone(0);
                monitor.Task = "Calculating Preview";
            }

            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }

            if (result.IsError)
            {
                return result;
            }
        }
        catch (OperationCanceledException)
        {
            return OperationResult.Canceled();
        }
        catch (Exception ex)
        {
            m_logger.Error("Failed to download Cellpose model.", ex);
            return OperationResult.Error(message: "Failed to download Cellpose model.");
        }

        // Devices are created only after the histogram step succeeds; if creation fails below, the
        // devices stay assigned and are released only in Finish.
        m_computationDevices =
            new CellPoseComputationDevices(
                model: modelPath, 
                logger: m_logger,
                numberOfThreads: GetAvailableCPUThreadsForOnnxSession());

        // A null session means both the exclusive GPU attempt and the fallback session creation
        // produced nothing.
        if (m_computationDevices.InferenceSession == null)
        {
            return OperationResult.Error(message: "Failed to create inference session.");
        }

        if (m_computationDevices.IplDevice == null)
        {
            return OperationResult.Error(message: "Failed to create ipl device.");
        }

        // The histogram result is combined with the base preparation result, so an error from
        // either is returned.
        result += base.Prepare(extent, monitor);

        return result.IsOk ? result : result;
    }

    public override OperationResult PrepareFrame(Extent extent, int frame, IProgressMonitor monitor)
    {
        // Converts the input-relative frame into the output storage's frame, e.g. input cropped T1
        // 5, output cropped T1 0 and frame 7 gives 2.
        int objectStorageFrame = frame + m_input.OutputObjectStorage.Extent.CroppedBounds.T1 - m_input.InputVoxelStorage.Extent.CroppedBounds.T1;
        m_publisher.BeginFrame(m_input.OutputObjectStorage, objectStorageFrame, new SubProgressMonitor(monitor, 0));

        return base.PrepareFrame(extent, frame, monitor);
    }

    /// <summary>
    /// Each caller block is replaced by its CellposeBlock, so later ProcessBlock calls receive
    /// blocks carrying the scaled regions and segmentation data.
    /// </summary>
    public override OperationResult PrepareBlocks(Block[,,] blocks, IProgressMonitor monitor)
    {
        // Blocks are from current (probably last) frame
        m_segmentationBlocks = new SegmentationBlock[blocks.GetLength(dimension: 0), blocks.GetLength(dimension: 1), blocks.GetLength(dimension: 2)];

        // Will Scale each block from the input extent to the output extent
        // also resetting the block region to match the scaled region
        for (int x = 0; x < blocks.GetLength(dimension: 0); ++x)
        {
            for (int y = 0; y < blocks.GetLength(dimension: 1); ++y)
            {
                for (int z = 0; z < blocks.GetLength(dimension: 2); ++z)
                {
                    var cellposeBlock = ScaleBlock(blocks[x, y, z]);
                    m_segmentationBlocks[x, y, z] = cellposeBlock.SegmentationBlock;
                    blocks[x, y, z] = cellposeBlock;
                }
            }
        }

        return base.PrepareBlocks(blocks, monitor);
    }

    public OperationResult ProcessBlocks(IEnumerable<Block> blocks, int blockCount, IProgressMonitor monitor)
    {
        // Guards against calls before Prepare or after Finish, when the devices are null.
        if (m_computationDevices?.InferenceSession == null || m_computationDevices?.IplDevice == null)
        {
            return OperationResult.Error(message: "Computation devices are not properly initialized.");
        }

        // Create a ParallelProgressMonitor to avoid progress issues
        var parallelMonitor = new ParallelProgressMonitor(monitor);
        // Each block contributes one unit set per stage, with inference counted three times in 3D;
        // e.g. 4 blocks in 3D give 4 × (reading + 3 × inference + smoothing + mask + components +
        // 1).
        int totalWork = blockCount *
        (CellposeRunner.ReadingWorkUnit
        + CellposeRunner.InferenceWorkUnit * ((m_inferenceInfo.Perform3D) ? 3 : 1) //// 3 iterations of inference for 3D
        + CellposeRunner.SmoothingWorkUnit
        + CellposeRunner.CreateMaskWorkUnit
        + CellposeRunner.ConnectedComponentExtractionWorkUnit
        + 1); //// 0 Write object masks to output + 1 Add Border from required 3D neighbor blocks

        // Use the parallelMonitor for BeginTask
        parallelMonitor.BeginTask("Processing Blocks", totalWork);

        // A new runner is built for every call, so nothing is carried between ProcessBlocks calls
        // except through the blocks themselves.
        var cellposeRunner = new CellposeRunner(
            session: m_computationDevices.InferenceSession,
            iplDevice: m_computationDevices.IplDevice,
            input: m_input,
            settings: m_settings,
            inferenceInfo: m_inferenceInfo,
            objectCreator: m_objectCreator,
            m_logger,
            parallelMonitor: parallelMonitor);

        try
        {
            Stopwatch watchAll = Stopwatch.StartNew();

            // Each stage is configured with one parallel task and a capacity of one; Wait blocks
            // until the pipeline ends or is cancelled through the monitor token, and failures
            // surface as exceptions caught below.
            ProducerConsumerFactory.UseChannel<CellposeBlock, CellposeBlock, CellposeBlock>()
                .WithSource(source: ReadBlockAsCellposeBlock(blocks, cellposeRunner), capacity: 1)
                .WithStep(step: cellposeRunner.ProcessBlock, parallelTasks: 1, capacity: 1)
                .WithStep2(step: cellposeRunner.PostprocessBlock, parallelTasks: 1, capacity: 1)
                .WithSink(sink: PublishBlock, parallelTasks: 1)
                .RunAsync(cancellation: monitor.Token)
                .Wait();

            m_logger.Debug($"Cellpose: Total processing in {watchAll.ElapsedMilliseconds} ms");
        }
        catch (Exception ex)
        {
            // Any exception raised while the monitor is cancelled is reported as cancellation
            // rather than failure.
            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }

            return OperationResult.Error(message: "Cellpose operations failed.", exception: ex);
        }

        return OperationResult.Ok();
    }

    public override OperationResult ProcessBlock(Block block, IProgressMonitor monitor)
    {
        // Only blocks produced by PrepareBlocks are accepted, since they carry the regions and
        // segmentation block the pipeline needs.
        if (block is not CellposeBlock)
        {
            return OperationResult.Error(message: "Missing block information");
        }

        return ProcessBlocks(blocks: [block], blockCount: 1, monitor);
    }

    public override OperationResult FinishFrame(Extent extent, int frame, bool cleanUpOnly, IProgressMonitor monitor)
    {
        // Only do operations if data was processed
        if (!cleanUpOnly && m_segmentationBlocks != null && m_segmentationBlocks.Length > 0)
        {
            // Five units: four for merging and one for publishing.
            monitor.BeginTask(5);

            // Objects kept back because they touch block borders are joined across neighbouring
            // blocks, using a majority-intersection overlap with ratio 0.35.
            var merger = new ObjectMerger()
            {
                OverlapCalculator = new MajorityIntersectionBasedOverlapCalculator { Ratio = 0.35 },
                TouchingCalculator = new OneWaySplitMajorityIntersectionBasedOverlapCalculator(),
            };

            merger.MergeBlocks(m_segmentationBlocks, new SubProgressMonitor(monitor, 4));

            // Publishes every object left in block [0, 0, 0] after merging, not only inner ones,
            // since no further blocks follow in this frame.
            PublishBlock(m_segmentationBlocks[0, 0, 0], false, new SubProgressMonitor(monitor, 1));
        }

        // Last frame at this point
        int objectStorageFrame = frame + m_input.OutputObjectStorage.Extent.CroppedBounds.T1 - m_input.InputVoxelStorage.Extent.CroppedBounds.T1;
        m_publisher.FinishFrame(m_input.OutputObjectStorage, objectStorageFrame, new SubProgressMonitor(monitor, 0));

        return base.FinishFrame(extent, frame, cleanUpOnly, monitor);
    }

    public override OperationResult Finish(Extent extent, bool cleanUpOnly, IProgressMonitor monitor)
    {
        // Nulling after disposal makes a repeated Finish do nothing and makes a later
        // ProcessBlocks return an error.
        if (m_computationDevices != null)
        {
            m_computationDevices.Dispose();
            m_computationDevices = null;
        }

        return base.Finish(extent, cleanUpOnly, monitor);
    }

    /// <summary>
    /// Lazy iterator: each block is read only when the pipeline pulls it, and blocks that are not
    /// CellposeBlock are skipped without error.
    /// </summary>
    private IEnumerable<CellposeBlock> ReadBlockAsCellposeBlock(IEnumerable<Block> blocks, CellposeRunner runner)
    {
        foreach (var block in blocks)
        {
            if (block is CellposeBlock cellposeBlock)
            {
                yield return runner.ReadBlock(cellposeBlock);
            }
        }
    }

    private CellposeBlock ScaleBlock(Block block)
    {
        var cellposeBlock = new CellposeBlock(block);

        Extent inputExtent = m_input.InputVoxelStorage.Extent;
        var usedDataBounds = VoxelStorageUtil.GetUsableDataBoundsForChannels(
            m_input.InputVoxelStorage, m_input.InputChannels).ToImageRegion();

        ModelShape modelShape = m_inferenceInfo.Metadata.InputShape;
        // In 3D the depth is the usable data depth capped by the model shape's X size; in 2D the
        // model shape's Z size is used.
        int blockDepth = m_inferenceInfo.Perform3D ? Math.Min(usedDataBounds.Depth, modelShape.X) : modelShape.Z;
        // The region read for inference is grown to at least the model's X, Y and depth sizes,
        // limited by the usable data bounds.
        cellposeBlock.RegionWithBorder = RegionUtils.MaintainMinimumDimensionSize(block.Region, usedDataBounds, modelShape.X, modelShape.Y, blockDepth, enforceMinimum: true);

        Extent outputExtent = m_input.OutputObjectStorage.Extent;

        double globalScaleX = (double)outputExtent.CompleteBounds.SizeX / inputExtent.CompleteBounds.SizeX;
        double globalScaleY = (double)outputExtent.CompleteBounds.SizeY / inputExtent.CompleteBounds.SizeY;
        double globalScaleZ = (double)outputExtent.CompleteBounds.SizeZ / inputExtent.CompleteBounds.SizeZ;

        // Store originally scaled block, so we have the full information
        cellposeBlock.ScaledRegionWithBorder = ScaleRegion(inputExtent, outputExtent, globalScaleX, globalScaleY, globalScaleZ, cellposeBlock.RegionWithBorder);

        var segmentationBlock = new SegmentationBlock();
        cellposeBlock.SegmentationBlock = segmentationBlock;

        segmentationBlock.Request = m_objectCreatorRequest;
        segmentationBlock.Frame = block.Frame;
        segmentationBlock.RegionWithoutBorder = ScaleRegion(inputExtent, outputExtent, globalScaleX, globalScaleY, globalScaleZ, cellposeBlock.Region);

        var workingRegion = m_objectCreatorInput.WorkingExtent.ToImageRegion();
        // A side is checked when the block's core edge lies inside the working region, offset by
        // the output cropped origin; e.g. working Left 0, cropped X1 100 and core Left 100 gives
        // false, while core Left 356 gives true.
        segmentationBlock.CheckLeftBorder = workingRegion.Left + outputExtent.CroppedBounds.X1 < segmentationBlock.RegionWithoutBorder.Left;
        segmentationBlock.CheckRightBorder = workingRegion.Right + outputExtent.CroppedBounds.X1 > segmentationBlock.RegionWithoutBorder.Right;
        segmentationBlock.CheckTopBorder = workingRegion.Top + outputExtent.CroppedBounds.Y1 < segmentationBlock.RegionWithoutBorder.Top;
        segmentationBlock.CheckBottomBorder = workingRegion.Bottom + outputExtent.CroppedBounds.Y1 > segmentationBlock.RegionWithoutBorder.Bottom;
        segmentationBlock.CheckFrontBorder = workingRegion.Front + outputExtent.CroppedBounds.Z1 < segmentationBlock.RegionWithoutBorder.Front;
        segmentationBlock.CheckBackBorder = workingRegion.Back + outputExtent.CroppedBounds.Z1 > segmentationBlock.RegionWithoutBorder.Back;

        // On checked sides the core shrinks by one voxel, e.g. core Left 356 and Right 611 with
        // both sides checked gives 357 to 610.
        int workLeft = segmentationBlock.CheckLeftBorder ? segmentationBlock.RegionWithoutBorder.Left + 1 : segmentationBlock.RegionWithoutBorder.Left;
        int workRight = segmentationBlock.CheckRightBorder ? segmentationBlock.RegionWithoutBorder.Right - 1 : segmentationBlock.RegionWithoutBorder.Right;
        int workTop = segmentationBlock.CheckTopBorder ? segmentationBlock.RegionWithoutBorder.Top + 1 : segmentationBlock.RegionWithoutBorder.Top;
        int workBottom = segmentationBlock.CheckBottomBorder ? segmentationBlock.RegionWithoutBorder.Bottom - 1 : segmentationBlock.RegionWithoutBorder.Bottom;
        int workFront = segmentationBlock.CheckFrontBorder ? segmentationBlock.RegionWithoutBorder.Front + 1 : segmentationBlock.RegionWithoutBorder.Front;
        int workBack = segmentationBlock.CheckBackBorder ? segmentationBlock.RegionWithoutBorder.Back - 1 : segmentationBlock.RegionWithoutBorder.Back;

        // When shrinking makes the core collapse on any axis, the inner region becomes an empty
        // region at the work start, so PublishBlock publishes nothing early and keeps every object
        // for merging.
        if (workRight < workLeft || workBottom < workTop || workBack < workFront)
        {
            segmentationBlock.InnerRegion = new ImageRegion(workLeft, workTop, workFront, w: 0, h: 0, d: 0);
        }
        else
        {
            segmentationBlock.InnerRegion = ImageRegion.FromLRTB(workLeft, workRight, workTop, workBottom, workFront, workBack);
        }

        // On checked sides the core grows by one voxel instead, giving a one-voxel halo into the
        // neighbouring block.
        workLeft = segmentationBlock.CheckLeftBorder ? segmentationBlock.RegionWithoutBorder.Left - 1 : segmentationBlock.RegionWithoutBorder.Left;
        workRight = segmentationBlock.CheckRightBorder ? segmentationBlock.RegionWithoutBorder.Right + 1 : segmentationBlock.RegionWithoutBorder.Right;
        workTop = segmentationBlock.CheckTopBorder ? segmentationBlock.RegionWithoutBorder.Top - 1 : segmentationBlock.RegionWithoutBorder.Top;
        workBottom = segmentationBlock.CheckBottomBorder ? segmentationBlock.RegionWithoutBorder.Bottom + 1 : segmentationBlock.RegionWithoutBorder.Bottom;
        workFront = segmentationBlock.CheckFrontBorder ? segmentationBlock.RegionWithoutBorder.Front - 1 : segmentationBlock.RegionWithoutBorder.Front;
        workBack = segmentationBlock.CheckBackBorder ? segmentationBlock.RegionWithoutBorder.Back + 1 : segmentationBlock.RegionWithoutBorder.Back;

        // The segmentation region is that grown core limited to the scaled bordered region, so it
        // never reaches beyond what was read.
        cellposeBlock.ScaledRegionWithBorder.Intersects(ImageRegion.FromLRTB(workLeft, workRight, workTop, workBottom, workFront, workBack), out segmentationBlock.Region);

        return cellposeBlock;
    }

    private ImageRegion ScaleRegion(Extent inputExtent, Extent outputExtent, double scaleX, double scaleY, double scaleZ, ImageRegion region)
    {
        // Each bound is zoomed relative to the input and output cropped origins; lower edges pass
        // left true and upper edges left false, so each side uses the rule Zoom applies to it.
        int scaled0TopLeftX = RegionMaskOperations.Zoom(region.Left, inputExtent.CroppedBounds.X1, outputExtent.CroppedBounds.X1, scaleX, left: true);
        int scaled1TopRightX = RegionMaskOperations.Zoom(region.Right, inputExtent.CroppedBounds.X1, outputExtent.CroppedBounds.X1, scaleX, left: false);

        int scaled0TopLeftY = RegionMaskOperations.Zoom(region.Top, inputExtent.CroppedBounds.Y1, outputExtent.CroppedBounds.Y1, scaleY, left: true);
        int scaled1TopRightY = RegionMaskOperations.Zoom(region.Bottom, inputExtent.CroppedBounds.Y1, outputExtent.CroppedBounds.Y1, scaleY, left: false);

        int scaled0TopLeftZ = RegionMaskOperations.Zoom(region.Front, inputExtent.CroppedBounds.Z1, outputExtent.CroppedBounds.Z1, scaleZ, left: true);
        int scaled1TopRightZ = RegionMaskOperations.Zoom(region.Back, inputExtent.CroppedBounds.Z1, outputExtent.CroppedBounds.Z1, scaleZ, left: false);

        return ImageRegion.FromLRTB(scaled0TopLeftX, scaled1TopRightX, scaled0TopLeftY, scaled1TopRightY, scaled0TopLeftZ, scaled1TopRightZ);
    }

    /// <summary>
    /// Pipeline sink: progress is tracked by the runner's parallel monitor, so a null monitor bound
    /// to the pipeline's token is used here, and an error becomes an exception that fails the
    /// pipeline.
    /// </summary>
    private void PublishBlock(CellposeBlock block, ProducerConsumerState state)
    {
        var segmentationBlock = block.SegmentationBlock;
        var result = PublishBlock(segmentationBlock, true, new NullProgressMonitor(state.CancellationToken));

        if (result.IsError)
        {
            throw new Exception(result.Message);
        }
    }

    private OperationResult PublishBlock(SegmentationBlock block, bool onlyInner, IProgressMonitor monitor)
    {
        // Blocks without objects finish their progress and succeed without publishing.
        if (block.Objects == null || block.Objects.Count == 0)
        {
            monitor.Done();

            return OperationResult.Ok();
        }

        // Four units: one for splitting the objects and three for publishing.
        monitor.BeginTask("Publishing block", 4);

        List<RegionMask3D> objectsForPublishing;
        if (onlyInner)
        {
            if (block.InnerRegion.IsEmpty)
            {
                objectsForPublishing = new List<RegionMask3D>();
            }
            else
            {
                // Each side check defaults to accepting everything and is tightened only for
                // checked sides, so edges at the working region boundary never hold objects back.
                Predicate<RegionMask3D> leftCheck = obj => true;
                Predicate<RegionMask3D> rightCheck = obj => true;
                Predicate<RegionMask3D> topCheck = obj => true;
                Predicate<RegionMask3D> bottomCheck = obj => true;
                Predicate<RegionMask3D> frontCheck = obj => true;
                Predicate<RegionMask3D> backCheck = obj => true;

                if (block.CheckLeftBorder)
                {
                    // Comparisons are strict, e.g. inner Left 357 and object X1 357 fails, so that
                    // object is kept for merging.
                    leftCheck = obj => obj.X1 > block.InnerRegion.Left;
                }

                if (block.CheckRightBorder)
                {
                    rightCheck = obj => obj.X2 < block.InnerRegion.Right;
                }

                if (block.CheckTopBorder)
                {
                    topCheck = obj => obj.Y1 > block.InnerRegion.Top;
                }

                if (block.CheckBottomBorder)
                {
                    bottomCheck = obj => obj.Y2 < block.InnerRegion.Bottom;
                }

                if (block.CheckFrontBorder)
                {
                    frontCheck = obj => obj.Z1 > block.InnerRegion.Front;
                }

                if (block.CheckBackBorder)
                {
                    backCheck = obj => obj.Z2 < block.InnerRegion.Back;
                }

                Predicate<RegionMask3D> keepEverythingInnerAndRemoveTouchingObjects = obj =>
                    leftCheck(obj) && rightCheck(obj) && topCheck(obj) && bottomCheck(obj) && frontCheck(obj) && backCheck(obj);

                var innerObjects = new List<RegionMask3D>();
                var touchingOuterRegionObjects = new List<RegionMask3D>();
                foreach (var regionMask in block.Objects)
                {
                    if (keepEverythingInnerAndRemoveTouchingObjects(regionMask))
                    {
                        innerObjects.Add(regionMask);
                    }
                    else
                    {
                        touchingOuterRegionObjects.Add(regionMask);
                    }
                }
                
                // Objects touching a checked border stay on the block for FinishFrame to merge;
                // only fully inner objects are published now.
                block.Objects = touchingOuterRegionObjects;
                objectsForPublishing = innerObjects;
            }
        }
        else
        {
            objectsForPublishing = block.Objects;
        }

        monitor.Worked();

        return PublishObjects(frame: block.Frame, objectsForPublishing, new SubProgressMonitor(monitor, 3));
    }

    private OperationResult PublishObjects(int frame, List<RegionMask3D> masks, IProgressMonitor monitor)
    {
        // Total work is the sum of the four stages, so each sub-monitor below receives exactly its
        // share.
        double closeHolesWork = m_objectCreator.RequiredWorkAmount(m_input.WorkingExtent, step: 1);
        double createObjectsWork = m_objectCreator.RequiredWorkAmount(m_input.WorkingExtent, step: 2);
        double filterObjectsWork = m_objectFilter.RequiredWorkAmount(m_input.WorkingExtent, step: 0);
        double publishWork = m_publisher.RequiredWorkAmount(m_input.WorkingExtent, step: 0);
        monitor.BeginTask(totalWork: closeHolesWork + createObjectsWork + filterObjectsWork + publishWork);

        if (masks.Count == 0)
        {
            monitor.Done();

            return OperationResult.Ok();
        }

        // The frame is shifted into output storage time, e.g. input T1 5 and output T1 0 turns
        // frame 7 into 2.
        if (m_input.InputVoxelStorage.Extent.CroppedBounds != m_input.OutputObjectStorage.Extent.CroppedBounds)
        {
            frame += m_input.OutputObjectStorage.Extent.CroppedBounds.T1 - m_input.InputVoxelStorage.Extent.CroppedBounds.T1;
        }

        // Steps run in this order, each replacing the mask list with its output; the first result
        // that is not OK stops processing.
        OperationResult result = m_objectCreator.CloseHoles(masks, out masks, new SubProgressMonitor(monitor, closeHolesWork));

        if (!result.IsOk)
        {
            return result;
        }

        // Masks removed by the size filter are discarded.
        result += m_objectFilter.Process(
            request: m_objectCreatorInput, 
            workingExtent: m_input.WorkingExtent, 
            frame: frame, 
            input: masks, 
            output: out masks,
            filteredOutput: out List<RegionMask3D> _,
            monitor: new SubProgressMonitor(monitor, filterObjectsWork));

        if (!result.IsOk)
        {
            return result;
        }

        result += m_objectCreator.Finalize(
            request: m_objectCreatorInput, 
            frame: frame, 
            masks: masks, 
            objects: out var objects, 
            monitor: new SubProgressMonitor(monitor, createObjectsWork));

        if (!result.IsOk)
        {
            return result;
        }

        // The publisher is given no filtered objects, only the finalized ones.
        result += m_publisher.Process(
            objects: objects,
            filteredObjects: new List<StorageObject>(), 
            objectStorage: m_input.OutputObjectStorage, 
            monitor: new SubProgressMonitor(monitor, publishWork));

        return result;
    }
    
    /// <summary>
    /// Splits the available threads across parallel batches with at least one each, e.g. 16 threads
    /// and 3 batches give 5.
    /// </summary>
    private int GetAvailableCPUThreadsForOnnxSession()
    {
        return Math.Max(1, DLBaseRunner.GetNumberOfThreadsToUse() / m_inferenceInfo.NumOfParallelBatches);
    }

    /// <summary>
    /// Holds the inference session and image-processing device; properties stay null when creation
    /// fails, which Prepare checks.
    /// </summary>
    private class CellPoseComputationDevices : IDisposable
    {
        public InferenceSession? InferenceSession { get; set; }

        public bool IsGPUInferenceSession { get; set; }

        public calnera.ipl.Device? IplDevice { get; set; }

        private ExclusiveCudaUsageWrapper? m_exclusiveSession;
        private IplDeviceWrapper? m_iplWrapper;
        private OnnxSessionWrapper? m_sessionWrapper;

        public CellPoseComputationDevices(string model, ILogger logger, int numberOfThreads)
        {
            // An exclusive GPU session supplies both the session and the device; otherwise a
            // separate session and device are created.
            if (DLBaseRunner.TryCreateExclusiveGPUSession(model, logger, out m_exclusiveSession))
            {
                InferenceSession = m_exclusiveSession?.Session;
                IplDevice = m_exclusiveSession?.IplDevice;
                IsGPUInferenceSession = true;
            }
            else
            {
                var result = DLBaseRunner.CreateInferenceSession(model, numberOfThreads, logger, out m_sessionWrapper);

                if (result == OperationResult.Ok())
                {
                    InferenceSession = m_sessionWrapper?.Session;
                    IsGPUInferenceSession = m_sessionWrapper?.IsGPUSession ?? false;
                }

                m_iplWrapper = InferenceHelper.CreateIplDevice(logger);

                if (m_iplWrapper != null)
                {
                    IplDevice = m_iplWrapper.DeviceInstance;
                }
            }
        }

        /// <summary>
        /// Properties are cleared before the wrappers are disposed, and the null checks let Dispose
        /// run more than once.
        /// </summary>
        public void Dispose()
        {
            InferenceSession = null;
            IplDevice = null;
            m_sessionWrapper?.Dispose();
            m_sessionWrapper = null;
            m_iplWrapper?.Dispose();
            m_iplWrapper = null;
            m_exclusiveSession?.Dispose();
            m_exclusiveSession = null;
        }
    }
    
    private OperationResult CalculateHistogramInfo(Extent extent, IProgressMonitor monitor)
    {
        ChannelIdentifierWithComponent[] channels = m_input.InputChannels!;

        // If the shared cache already holds every channel for every cropped frame, no histograms
        // are computed.
        if (m_inferenceInfo.ExtremaCache != null)
        {
            if (Enumerable.Range(extent.CroppedBounds.T1, extent.CroppedBounds.SizeT).All(t => m_inferenceInfo.ExtremaCache.IsCached(channels, t)))
            {
                return OperationResult.Ok();
            }
        }

        // One unit per channel per frame, e.g. cropped T1 2 with SizeT 3 and two channels gives
        // six units over frames 2 to 4.
        monitor.BeginTask("Calculating Histogram", channels.Length * extent.CroppedBounds.SizeT);
        var cache = m_inferenceInfo.ExtremaCache ?? new ExtremaCacheHandler();
        for (int t = extent.CroppedBounds.T1; t <= extent.CroppedBounds.T2; ++t)
        {
            for (int i = 0; i < channels.Length; ++i)
            {
                var channel = channels[i];

                if (monitor.IsCanceled)
                {
                    return OperationResult.Canceled();
                }

                // Channels already cached for this frame are counted as done and skipped, so only
                // missing entries are computed.
                if (cache.IsCached([channel], t))
                {
                    monitor.Worked();
                    continue;
                }

                // The histogram covers the whole frame, not the cropped bounds.
                var histEvalRequest = new EvaluationRequest(
                    storage: m_input.InputVoxelStorage,
                    channel: channel.Channel,
                    frame: t,
                    useCroppedBounds: false)
                {
                    EvaluatorId = ImageEvaluationIdentifiers.HistogramEvaluatorID,
                    Settings = [ProcessingSettings.Empty],
                    Component = channel.Component,
                };

                Histogram? histogram = ImageEvaluatorUtil.CalculateHistogram(
                    histEvalRequest,
                    new SubProgressMonitor(monitor))?.FirstOrDefault();

                if (monitor.IsCanceled)
                {
                    return OperationResult.Canceled();
                }

                if (histogram == null)
                {
                    return OperationResult.Error(message: "Could not prepare frame.");
                }

                // The lower and upper quantiles from settings become the stored minimum and
                // maximum for this channel and frame.
                double minimum = HistogramThresholder.ComputeQuantile(m_settings.LowerQuantile, histogram, monitor);
                double maximum = HistogramThresholder.ComputeQuantile(m_settings.UpperQuantile, histogram, monitor);

                if (monitor.IsCanceled)
                {
                    return OperationResult.Canceled();
                }

                cache.SetData(timeSpan: t, channel: channel, new Extrema { Minimum = minimum, Maximum = maximum });
            }
        }

        // The cache is stored back on the shared inference info, so later runs with the same info
        // can skip cached frames.
        m_inferenceInfo.ExtremaCache = cache;

        return OperationResult.Ok();
    }
}
