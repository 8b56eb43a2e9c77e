/*
 * Evaluates one or two channels of a voxel storage block by block with a registered binary
 * evaluation filter, acting as a processor that a strategy drives through Prepare, PrepareFrame,
 * ProcessBlock, FinishFrame and Finish. Prepare creates the filter and a fresh per-run aggregator.
 * Each block is read, checked for enough intensity variance and, if it passes, evaluated and
 * collected. A frame stops evaluating blocks once its counted volume exceeds RequiredVolume, and a
 * frame ending below it throws LowIntensityException so the caller can retry at a lower intensity
 * mode. Finish hands the run's results to the caller's aggregator and releases the filter and
 * thread limit.
 */
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.filters;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.binaryImageEvaluation
{
    public class BinaryImageEvaluator<T> : BaseProcessor where T : ImageEvaluation
    {
        #region Fields

        private BinaryEvaluationRequest m_request;
        private IImageEvaluationAggregator<T> m_aggregator;
        /// <summary>
        /// Collects one run's evaluations. It is created in Prepare, set to null in Finish, and
        /// copied into m_aggregator only when Finish accepts the run.
        /// </summary>
        private IImageEvaluationAggregator<T> m_runAggregator;

        /// <summary>
        /// Volume counted from the bounds of evaluated blocks in the current frame. PrepareFrame
        /// resets it, so FinishFrame and Finish see only the latest frame's total.
        /// </summary>
        private long m_evaluatedVolume;

        private ProcessingObjectDescriptor m_evaluationHandler;
        /// <summary>
        /// Thread reservation taken from the handler in Prepare and handed back in Finish.
        /// </summary>
        private ThreadLimit m_evaluationThreadLimit = ThreadLimit.None;

        private BinaryImageEvaluationFilter m_evaluationFilter = null;

        private ProcessingProperties m_evaluationProperties;

        #endregion

        #region Properties
        public override ProcessingProperties ProcessingProperties => m_evaluationProperties;
        public EvaluationIntensityMode LowIntensityMode { get; set; }
        /// <summary>
        /// Volume each frame must reach. RequiredSubsetAmount reports the same value.
        /// </summary>
        public long RequiredVolume { get; set; }
        public override double RequiredSubsetAmount { get => RequiredVolume; }

        #endregion

        #region Constructor

        /// <summary>
        /// Throws if no descriptor is registered for the request's evaluator id. Processing
        /// properties are fixed here from the first settings entry and the extent's pixel size and
        /// type, so Settings must hold at least one entry.
        /// </summary>
        public BinaryImageEvaluator(BinaryEvaluationRequest request, IImageEvaluationAggregator<T> aggregator)
        {
            m_request = request;
            m_aggregator = aggregator;
            m_evaluationHandler = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(m_request.EvaluatorId);
            if (m_evaluationHandler == null)
            {
                throw new Exception("Necessary evaluator could not be loaded");
            }
            m_evaluationProperties = m_evaluationHandler.DetermineProperties(m_request.Settings[0], m_request.Extent.PixelSize, m_request.Extent.PixelType);
        }

        #endregion

        #region ImageProcessing implementation

        /// <summary>
        /// Only step 4 reports work, one unit; every other step reports none.
        /// </summary>
        public override double RequiredWorkAmount(Extent extent, int step)
        {
            if (step == 4)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Must run before ProcessBlock. The thread limit is derived from the threads available per
        /// block, and the created instance must be a BinaryImageEvaluationFilter or an exception is
        /// thrown.
        /// </summary>
        public override OperationResult Prepare(Extent extent, IProgressMonitor monitor)
        {
            m_evaluationThreadLimit = m_evaluationHandler.LimitNumberOfThreads(GetAvailableNumberOfThreadsPerBlock());
            m_evaluationFilter = m_evaluationHandler.CreateInstance(m_request.Settings) as BinaryImageEvaluationFilter;
            if (m_evaluationFilter == null)
            {
                throw new Exception("Necessary evaluator could not be loaded");
            }
            m_evaluationFilter.Initialize(m_request.Extent.PixelSize, m_request.Extent.PixelType);
            // Each run collects on its own, so a run retried at a lower demand leaves nothing
            // behind.
            m_runAggregator = ImageEvaluationAggregatorFactory.Create<T>();

            return OperationResult.Ok();
        }

        public override OperationResult PrepareFrame(Extent extent, int frame, IProgressMonitor monitor)
        {
            m_evaluatedVolume = 0;

            return OperationResult.Ok();
        }

        public override OperationResult ProcessBlock(Block block, IProgressMonitor monitor)
        {
            // The comparison is strict: at exactly RequiredVolume one more block is still
            // evaluated, and only after that are blocks skipped.
            if (m_evaluatedVolume > RequiredVolume)
            {
                return OperationResult.Ok();
            }

            BlockBounds bounds = block.Region.GetBounds(block.Frame, m_request.Channel, m_request.Storage);

            // Five units: one for each channel read and four for the filter.
            monitor.BeginTask("Process block", 5);
            ProcessingBlock firstBlock = VoxelDataLoader.ReadBlock(m_request.Storage, block, m_request.Channel, ProcessingProperties, new SubProgressMonitor(monitor, 1));
            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }
            // Without Channel2 no second read takes place and the filter receives null.
            ProcessingBlock secondBlock = m_request.Channel2 != null ? VoxelDataLoader.ReadBlock(m_request.Storage, block, m_request.Channel2, ProcessingProperties, new SubProgressMonitor(monitor, 1)) : null;
            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }

            // Avoid Finalizer Thread flooding
            long amountOfMemory = m_evaluationProperties.OverallVoxelSizeDuringProcessing * firstBlock.Volume;
            // The pressure is sized from the first block only, as OverallVoxelSizeDuringProcessing
            // times its volume. The finally block removes the same amount even on cancel.
            GC.AddMemoryPressure(amountOfMemory);
            try
            {
                if (monitor.IsCanceled)
                {
                    return OperationResult.Canceled();
                }
                // A block that fails the variance check is skipped and its volume is not counted,
                // so a frame made of dim blocks ends short of RequiredVolume.
                if (IsGoodBlock(firstBlock))
                {
                    if (secondBlock == null || IsGoodBlock(secondBlock))
                    {
                        IEnumerable<T> evaluations = m_evaluationFilter.ProcessBlock(firstBlock, secondBlock, bounds, new SubProgressMonitor(monitor, 4))?.OfType<T>();
                        if (monitor.IsCanceled)
                        {
                            return OperationResult.Canceled();
                        }
                        // The aggregate is weighted by the loaded block's volume, while the frame
                        // count below adds the bounds volume. A filter that returns null passes
                        // null evaluations on.
                        m_runAggregator.Aggregate(evaluations?.ToArray(), firstBlock.Volume);
                        m_evaluatedVolume += bounds.Volume;
                    }
                }
            }
            finally
            {
                // Keeps both blocks reachable until the memory pressure is removed.
                GC.KeepAlive(firstBlock);
                GC.KeepAlive(secondBlock);
                GC.RemoveMemoryPressure(amountOfMemory);
            }
            return OperationResult.Ok();
        }

        /// <summary>
        /// The exception propagates out of the strategy run to BinaryImageEvaluatorUtil, which
        /// lowers LowIntensityMode and starts a new run.
        /// </summary>
        public override OperationResult FinishFrame(Extent extent, int frame, bool cleanUpOnly, IProgressMonitor monitor)
        {
            if (m_evaluatedVolume < RequiredVolume)
            {
                throw new LowIntensityException();
            }
            return OperationResult.Ok();
        }

        public override OperationResult Finish(Extent extent, bool cleanUpOnly, IProgressMonitor monitor)
        {
            // Only a run whose frames all met RequiredVolume, or the last run at None, hands its
            // evaluations on; a run that FinishFrame failed is retried and its results dropped.
            if (!cleanUpOnly && (m_evaluatedVolume >= RequiredVolume || LowIntensityMode == EvaluationIntensityMode.None)
                && m_runAggregator != null && m_runAggregator.GetVoxelCount() > 0)
            {
                m_aggregator.Aggregate(m_runAggregator.GetEvaluation(), m_runAggregator.GetVoxelCount());
            }
            // Cleared on every call, including clean-up only, so each new run needs Prepare to
            // create a fresh one.
            m_runAggregator = null;
            if (m_evaluationFilter != null)
            {
                m_evaluationFilter.Finish();
                m_evaluationFilter = null;
            }
            m_evaluationHandler.ReleaseNumberOfThreadsLimit(m_evaluationThreadLimit);
            m_evaluationThreadLimit = ThreadLimit.None;

            return OperationResult.Ok();
        }

        /// <summary>
        /// Every block passes in mode None. Otherwise the block's variance, read through a
        /// max-component accessor, must exceed a threshold: in Normal it is 5, 50 or 500 for Gray8,
        /// Gray16 and Gray32 and double.Epsilon for Float32. Low, and any other component type,
        /// keep 0, so only a block of identical values fails. Example: a Gray16 block with variance
        /// 40 fails in Normal but passes in Low.
        /// </summary>
        protected bool IsGoodBlock(ProcessingBlock block)
        {
            if (LowIntensityMode == EvaluationIntensityMode.None)
            {
                return true;
            }
            double intensityThreshold = 0;
            if (LowIntensityMode == EvaluationIntensityMode.Normal)
            {
                switch (block.Type.Info().ComponentType)
                {
                    case PixelType.Gray8:
                        intensityThreshold = 5.0;
                        break;
                    case PixelType.Gray16:
                        intensityThreshold = 50.0;
                        break;
                    case PixelType.Gray32:
                        intensityThreshold = 500.0;
                        break;
                    case PixelType.Float32:
                        intensityThreshold = double.Epsilon;
                        break;
                }
            }
            using (IManagedPixelDataAccessor pixelAccessor = ManagedPixelDataAccessor.CreateAccessor(block.Type, PixelDataAccess.MaxComponent, 0))
            {
                return ImageEvaluatorUtil.GetBlockVariance(block, pixelAccessor) > intensityThreshold;
            }
        }
        #endregion
    }
}
