/*
 * Settings for a pixel classification filter, a tiling strategy that splits a working extent into
 * overlapping blocks and processes them in parallel, helpers that size tiles and splitters from
 * CPU and GPU memory, and pixel size checks against a stored configuration. IsTilingRequired asks
 * EstimateSplitCount whether more than one block is needed. SplitFrame then builds the splitter
 * through GetSplitter and stores the per-block thread budget. LabelBlocks reads that budget,
 * labels and publishes every block in parallel, and stops at a failure or cancellation.
 */
using calnera.analysis.core;
using calnera.analysis.classifier.model;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.strategies;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.Helper;
using calnera.processing.execution;
using System.Reflection;
using System.Threading.Tasks;
using System;
using Newtonsoft.Json;
// using calnera.analysis.classifier.classifier.utils;


namespace calnera.analysis.classifier.operation.vigra
{
    [Obfuscation]
    public class IlastikFilterSettings
    {
        public int ExportClass
        {
            get;
            set;
        }

        /// <summary>
        /// StringEnumConverter writes the enum by member name instead of its numeric value, and
        /// reads it back the same way.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public MLComputationMethod ComputationMethod
        {
            get;
            set;
        }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public VoxelOperationOutputMode OutputMode
        {
            get;
            set;
        }
        
        public string OutputFilePath
        {
            get;
            set;
        }

        public bool CreateNewChannels
        {
            get;
            set;
        }
   
        /// <summary>
        /// Defaults are CUDA computation, a temporary document as output, no output path, new
        /// channels enabled and an export class of -1.
        /// </summary>
        public static IlastikFilterSettings CreateDefault()
        {
            return new IlastikFilterSettings
            {
                ExportClass = -1,
                OutputFilePath = null,
                OutputMode = VoxelOperationOutputMode.TempDocument,
                ComputationMethod = MLComputationMethod.CUDA,
                CreateNewChannels = true
            };
        }
    }

    public class IlastikMultiThreadingStrategy : Strategy
    {
        /// <summary>
        /// Threads each block may use. It starts at 1 and is recomputed by SplitFrame, so
        /// Initialize and LabelBlocks see 1 until SplitFrame has run.
        /// </summary>
        int m_numberOfThreadsPerBlock = 1;

        /// <summary>
        /// When tiled, the labeler is capped at the per-block thread budget; otherwise it gets -1,
        /// the same value LabelBlocks restores for the creator and publisher.
        /// </summary>
        protected override void Initialize(SegmentationRequest request, Extent workingExtent, bool isTiled)
        {
            ((BaseProcessingStep)request.Labeler).MaximumNumberOfThreads = isTiled ? m_numberOfThreadsPerBlock : -1;
            base.Initialize(request, workingExtent, true);
        }

        /// <summary>
        /// Tiling is needed if the base strategy demands it, or if the estimate for this extent
        /// needs more than one block.
        /// </summary>
        protected override bool IsTilingRequired(SegmentationRequest request, Extent workingExtent)
        {
            if (base.IsTilingRequired(request, workingExtent))
                return true;
            ProcessingProperties props = request.ProcessingProperties(workingExtent);
            int mergeOverlap = request.Merger.GetMinimalOverlap(((Storage)request.Input.InputVoxelStorage).Extent, request.Input.InputVoxelStorage);
            // Work goes plane-wise when the base flag is set, the properties lack 3D support, or
            // the extent is not a volume.
            var planeWise = base.PerformPlaneWise || !props.Supports3D || !workingExtent.IsVolume;
            var numberAmountOfSplits = IlastikOperationsHelper.EstimateSplitCount(workingExtent, props, mergeOverlap, planeWise);
            return numberAmountOfSplits.MinimumBlockCount > 1;
        }

        protected override calnera.analysis.imageProcessing.utils.IRegionSplitter SplitFrame(SegmentationRequest request, Extent workingExtent, int frame)
        {
            ProcessingProperties props = request.ProcessingProperties(workingExtent);
            var planeWise = base.PerformPlaneWise || !props.Supports3D || !workingExtent.IsVolume;

            int mergeOverlap = request.Merger.GetMinimalOverlap(((Storage)request.Input.InputVoxelStorage).Extent, request.Input.InputVoxelStorage);
            ImageRegion region = workingExtent.ToImageRegion();

            var propsWithOverlapAdded = new ProcessingProperties(props);
            
            // The kernel is set on the new properties object, so the request's own properties are
            // not reassigned. A kernel of twice the merge overlap gives each block enough border
            // for the merger.
            propsWithOverlapAdded.Kernel = new KernelSize(2 * mergeOverlap);

            var splitter = IlastikOperationsHelper.GetSplitter(region, planeWise, propsWithOverlapAdded);

            // Processors are shared evenly among parallel blocks with integer division. With 8
            // processors and a splitter allowing 4 in parallel, each block gets 8 / 4 = 2 threads.
            var cpusPerSplit = Memory.AvailableProcessors();
            base.MaximumNumberOfThreads = splitter.MaximumParallelProcessorCount;
            m_numberOfThreadsPerBlock = cpusPerSplit / base.MaximumNumberOfThreads;
            return splitter;
        }

        /// <summary>
        /// Labels and publishes every block through one flat parallel loop. Each block reports to
        /// its own sub-monitor that shares the parent monitor under a common lock.
        /// </summary>
        protected override OperationResult LabelBlocks(SegmentationBlock[,,] blocks, Extent workingExtent, IProgressMonitor monitor)
        {
            OperationResult result = OperationResult.Ok();
            var lockObject = new object();
            var request = blocks[0, 0, 0].Request;
            /// The block will manage the voxel storage ... 
            VoxelStorage storage = request.Input.InputVoxelStorage;

            var labelBlockAmount = GetLabelBlockAmount(request, workingExtent);
            var objectPublishingAmount = ((BaseProcessingStep)request.Publisher).RequiredWorkAmount(workingExtent, 0);

            ((BaseProcessingStep)request.Creator).MaximumNumberOfThreads = m_numberOfThreadsPerBlock;
            ((BaseProcessingStep)request.Publisher).MaximumNumberOfThreads = m_numberOfThreadsPerBlock;

            // Total work is the block count times the labeling plus publishing amount, matching
            // the two sub-monitors created for each block.
            monitor.BeginTask("Process blocks", blocks.Length * (labelBlockAmount + objectPublishingAmount));

            int dimX = blocks.GetLength(0);
            int dimY = blocks.GetLength(1);
            int dimZ = blocks.GetLength(2);

            int nBlocks = dimX * dimY * dimZ;
            // The finally block resets the creator and publisher thread limits to -1 on success,
            // failure or cancellation.
            try
            {

                // The parallel options carry the monitor's cancellation token. Cancellation
                // surfaces as OperationCanceledException and is turned into a canceled result
                // below.
                Parallel.For(0, nBlocks, CurrentParallelOptions(monitor.Token), (index, state) =>
                {
                // The stop checks let the remaining iterations return early once any block has
                // failed.
                if (state.IsStopped)
                    return;

                // The flat index is decoded with x varying fastest. With dimX = 3 and dimY = 2,
                // index 7 gives x = 1, y = (7 / 3) % 2 = 0 and z = 7 / 6 = 1.
                int x = index % dimX;
                int y = (index / dimX) % dimY;
                int z = index / (dimX * dimY);
                var block = blocks[x, y, z];

                OperationResult blockResult = block.Process(new MultiThreadedSubProgressMonitor(lockObject, monitor, state, labelBlockAmount));

                if (state.IsStopped)
                    return;

                // A failing result is written to the shared result and the loop is stopped, so
                // this block is not published.
                if (!blockResult.IsOk)
                {
                    result = blockResult;
                    state.Stop();
                    return;
                }

                // Each block is published right after its own labeling rather than after all
                // blocks finish.
                blockResult = PublishBlock(block, workingExtent, true, new MultiThreadedSubProgressMonitor(lockObject, monitor, state, objectPublishingAmount));

                if (state.IsStopped)
                    return;

                if (!blockResult.IsOk)
                {
                    result = blockResult;
                    state.Stop();
                    return;
                }
            });
            }
            catch (OperationCanceledException)
            {
                return OperationResult.Canceled();
            }
            finally
            {
                ((BaseProcessingStep)request.Creator).MaximumNumberOfThreads = -1;
                ((BaseProcessingStep)request.Publisher).MaximumNumberOfThreads = -1;
            }

            // Stays Ok unless a block failed.
            return result;
        }
    }

    public class IlastikOperationsHelper
    {

        /// <summary>
        /// Border, maximum pixel size and memory per pixel come from VigraRunner, and GPU limits
        /// are added when allowed. Work is plane-wise when the classifier does not use 3D features.
        /// </summary>
        public static calnera.analysis.imageProcessing.utils.RegionSplitter GetSplitter(ImageRegion region, VigraConfiguration config, PixelSize pixelSize, calnera.ipl.Device iplDevice, bool iplUsesGPU)
        {
            var foundBorder = VigraRunner.GetBorderSize(config);
            var props = new ProcessingProperties(foundBorder.X, foundBorder.Y, foundBorder.Z,
                VigraRunner.GetMaximumPixelSize(config), VigraRunner.GetRequiredMemoryPerPixel(config));

            AddNecessaryGPUInfoToProps(config, props, iplDevice, iplUsesGPU);

            return GetSplitter(region, !config.Classifier.Uses3DFeatures, props);
        }


        /// <summary>
        /// GPU limits are set only when the feature set allows non-VIGRA calculation and the device
        /// exists, is not disposed and GPU use is on.
        /// </summary>
        public static void AddNecessaryGPUInfoToProps(VigraConfiguration config, ProcessingProperties props, calnera.ipl.Device iplCalculationDevice, bool iplGPUUsage)
        {
            if (!config.Classifier.FeatureSet.AllowedToUseNonVIGRACalculation)
                return;

            if (iplCalculationDevice != null && !iplCalculationDevice.IsDisposed && iplGPUUsage)
            {
                props.GPUisUsed = true;
                // Only two thirds of the device's free memory is budgeted; for example, 6 GB free
                // gives 4 GB.
                props.GPUMemoryAvailable = (ulong)(iplCalculationDevice.AvailableMemory / 1.5);
                props.GPUMaximumVoxelSizeDuringProcessing = 28;
                props.GPUOverallVoxelSizeDuringProcessing = props.GPUMaximumVoxelSizeDuringProcessing * 2;
            }
        }

        /// <summary>
        /// Starts at 4096 and halves until the GPU estimate fits, then keeps halving until the CPU
        /// estimate fits, so the result satisfies both budgets.
        /// </summary>
        public static int GetTileSize(int scaleInZ, double featureZoom, int channelCount, int sampleCount, calnera.ipl.Device iplCalculationDevice, bool iplUsesGPU)
        {
            ulong maxTileSize = 4096;

            var memoryInfo = calnera.browser.util.MemoryInfo.Get();

            // seems only to use half of totalPhysical Memory
            var checkMemory = (ulong)(Math.Min(memoryInfo.TotalPhysicalMemory, memoryInfo.AvailableVirtualMemory) * 0.5);
            // Without a usable GPU device, the GPU check uses the CPU budget.
            var checkMemoryGpu = checkMemory;

            if (iplCalculationDevice != null && !iplCalculationDevice.IsDisposed && iplUsesGPU)
            {
                checkMemoryGpu = (ulong)(iplCalculationDevice.AvailableMemory / 1.5);
            }

            bool isTooBig = true;
            while (isTooBig)
            {
                // Estimated bytes are the zoomed tile area × (2·scaleInZ + 1) × 6 × 8. At 4096,
                // zoom 1 and scaleInZ 0, that is 16,777,216 × 48 = 805,306,368, so a 512 MiB
                // budget halves the tile to 2048, costing 201,326,592. At worst halving reaches 0,
                // where the cost is 0, and the loop ends.
                if ((ulong)((long)((ulong)(maxTileSize * featureZoom) * (ulong)(maxTileSize * featureZoom)) * ((scaleInZ * 2) + 1) * 6 * 8) > checkMemoryGpu)
                {
                    maxTileSize /= 2;
                }
                else
                {
                    isTooBig = false;
                }

            }
            isTooBig = true;
            while (isTooBig)
            {
                // Estimated bytes are the zoomed tile area × channels × samples × 8. With 3
                // channels and 4 samples at 4096, that is 1,610,612,736.
                if ((ulong)((long)((ulong)(maxTileSize * featureZoom) * (ulong)(maxTileSize * featureZoom)) * (channelCount) * (sampleCount) * 8) > checkMemory)
                {
                    maxTileSize /= 2;
                }
                else
                {
                    isTooBig = false;
                }

            }
            
            // The value is at most 4096, so the cast cannot overflow.
            return (int)maxTileSize;
        }

        /// <summary>
        /// Each split may use at most two processors, or fewer if fewer are available.
        /// </summary>
        public static calnera.analysis.imageProcessing.utils.RegionSplitter GetSplitter(ImageRegion region, bool planeWise, ProcessingProperties props)
        {
            int cpusPerSplit = Math.Min(2, Memory.AvailableProcessors());
            return new calnera.analysis.imageProcessing.utils.RegionSplitter(region, props, cpusPerSplit, planeWise, int.MaxValue, 2);
        }

        /// <summary>
        /// Applies the same doubled-overlap kernel as SplitFrame, so the estimate matches the real
        /// split. Plane-wise estimates use only X and Y sizes; others also use Z.
        /// </summary>
        public static calnera.analysis.imageProcessing.utils.BlockCount EstimateSplitCount(Extent workingExtent, ProcessingProperties props, int mergeOverlap, bool performPlaneWise)
        {
            ProcessingProperties propsWithOverlapAdded = new ProcessingProperties(props);
            propsWithOverlapAdded.Kernel = new KernelSize(2 * mergeOverlap);
            var cpusPerSplit = Math.Min(2, Memory.AvailableProcessors());
            if (performPlaneWise)
            {
                return calnera.analysis.imageProcessing.utils.RegionSplitter.EstimateBlockCount(workingExtent.CroppedBounds.SizeX, workingExtent.CroppedBounds.SizeY, propsWithOverlapAdded, cpusPerSplit, 1);
            }
            else
            {
                return calnera.analysis.imageProcessing.utils.RegionSplitter.EstimateBlockCount(workingExtent.CroppedBounds.SizeX, workingExtent.CroppedBounds.SizeY, workingExtent.CroppedBounds.SizeZ, propsWithOverlapAdded, cpusPerSplit, 1);
            }
        }

    }

    class IlastikPixelSizeValidation
    {
        /// <summary>
        /// Takes the smallest current spacing of X and Y, plus Z only with 3D features, and the
        /// smallest stored spacing chosen the same way. The stored value is divided by FeatureZoom.
        /// For example, stored [0.5, 0.4, 1.0] in 2D with FeatureZoom 2 gives 0.4 / 2 = 0.2. Only
        /// text is produced; nothing is compared here.
        /// </summary>
        internal static void ValidatePixelSize(VigraConfiguration configuration, Extent extent, out string currentPixelSizeText, out string originalPixelSizeText)
        {
            var currentX = extent.PixelSize.X;
            var currentY = extent.PixelSize.Y;
            var currentZ = double.MaxValue;
            if (configuration.Use3DFeatures)
                currentZ = extent.PixelSize.Z;

            double originalPixelSize = Math.Min(currentX, currentY);
            if (configuration.Use3DFeatures)
                originalPixelSize = Math.Min(originalPixelSize, currentZ);

            // the original sizing has to be zoomed to be used for checking other data sets to have the identical feature calculation
            // because the features were computed with the FeatureZoom
            var original = configuration.PixelSizes;

            // check the pixel dimension, take the minimal one of x,y and z
            var origPixelSize = original[0];
            if (origPixelSize > original[1])
                origPixelSize = original[1];
            if (origPixelSize > original[2] && configuration.Use3DFeatures)
                origPixelSize = original[2];

            MachineLearningSerializer.GetPixelSizesAsText(out currentPixelSizeText, out originalPixelSizeText, originalPixelSize, origPixelSize * (1.0 / configuration.Classifier.FeatureSet.FeatureZoom));
        }

        /// <summary>
        /// Runs only when the first stored pixel size is -1.
        /// </summary>
        internal static void CheckMissingPixelSize(VigraConfiguration configuration, InputPort primaryInputPort)
        {
            if (configuration != null)
            {
                // pixel size = -1 -> load/serialize
                if (configuration.PixelSizes[0] == -1)
                {
                    // Needs a connected primary input with an extent; otherwise the sizes stay
                    // unset.
                    if (primaryInputPort != null && primaryInputPort.IsConnected && primaryInputPort.Extent != null)
                    {
                        // The feature set derives its sizes from the input's pixel size. They are
                        // then copied into PixelSizes in X, Y, Z order.
                        configuration.Classifier.FeatureSet.SetOriginalPixelSize(primaryInputPort.Extent.PixelSize);

                        configuration.PixelSizes[0] = configuration.Classifier.FeatureSet.PixelSizeX;
                        configuration.PixelSizes[1] = configuration.Classifier.FeatureSet.PixelSizeY;
                        configuration.PixelSizes[2] = configuration.Classifier.FeatureSet.PixelSizeZ;
                    }
                }
            }
        }
    }

}
