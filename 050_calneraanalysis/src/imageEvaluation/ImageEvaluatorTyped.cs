/*
 * Evaluates image blocks through a three-stage concurrent pipeline and merges the per-block
 * results according to intensity suitability. The host calls PrepareBlocks first, which sizes the
 * pipeline and starts the loading, evaluation and aggregation tasks. ProcessBlock then feeds
 * blocks in as numbered work items, and FinishBlocks shuts the stages down in order and combines
 * the results. Between the stages, loader tasks attach voxel data, evaluator tasks classify each
 * block and run a filter over it, and one aggregation task restores the original order and routes
 * results into normal, low and none aggregators.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace calnera.analysis.imageEvaluation
{
    /// <summary>
    /// Holds one block's state as it moves through the pipeline. Index is the order in which
    /// ProcessBlock received the block, and Data is filled by a loader and cleared again after
    /// evaluation. SuitableForMode and Evaluation are set by an evaluator.
    /// </summary>
    internal class BlockToEvaluate<T> where T : ImageEvaluation
    {
        public int Index;
        public Block Block;
        public ProcessingBlock Data;
        public EvaluationIntensityMode SuitableForMode;
        public T[]? Evaluation;
    }

    internal class ImageEvaluator<T> : BaseProcessor
        where T : ImageEvaluation
    {
        private EvaluationRequest m_request;
        /// <summary>
        /// These per-mode partial results are recreated in PrepareBlocks, and FinishBlocks decides
        /// which of them reach m_finalAggregator.
        /// </summary>
        private IImageEvaluationAggregator<T> m_normalAggregator;
        private IImageEvaluationAggregator<T> m_lowAggregator;
        private IImageEvaluationAggregator<T> m_noneAggregator;
        private IImageEvaluationAggregator<T> m_finalAggregator;
        /// <summary>
        /// Sum of the bounds volumes of blocks counted toward RequiredVolume. The aggregation task
        /// writes it, and ProcessBlock reads it to stop enqueuing.
        /// </summary>
        private Int64 m_evaluatedVolume;
        private Int32 m_index;

        ProcessingObjectDescriptor? m_evaluationHandler;
        ProcessingProperties? m_evaluationProperties;
        public override ProcessingProperties? ProcessingProperties
        {
            get
            {
                return m_evaluationProperties;
            }
        }

        /// <summary>
        /// The thread limit is taken from the evaluation handler in PrepareBlocks and handed back
        /// in FinishBlocks.
        /// </summary>
        private ThreadLimit m_evaluationThreadLimit = ThreadLimit.None;

        Task[] m_loadingTasks;
        Task[] m_evaluationTasks;
        Task m_aggregationTask;
        /// <summary>
        /// The load and evaluate queues are bounded to the pipeline concurrency, so ProcessBlock
        /// and the loaders block while downstream stages fall behind. The aggregate queue is
        /// unbounded.
        /// </summary>
        BlockingCollection<BlockToEvaluate<T>> m_blocksToLoad;
        BlockingCollection<BlockToEvaluate<T>> m_blocksToEvaluate;
        BlockingCollection<BlockToEvaluate<T>> m_blocksToAggregate;

        /// <summary>
        /// Blocks whose suitability mode compares less than or equal to this value in enum order
        /// count toward RequiredVolume. FinishBlocks may lower the effective mode.
        /// </summary>
        public EvaluationIntensityMode IntensityMode { get; set; }

        public Int64 RequiredNormalVolume { get; set; }

        public Int64 RequiredLowVolume { get; set; }

        public Int64 RequiredVolume { get; set; }

        public override double RequiredSubsetAmount
        {
            get { return RequiredVolume; }
        }

        /// <summary>
        /// Throws when the registry has no descriptor for EvaluatorId. Processing properties come
        /// from the first settings entry, using the component type of the storage pixel type when a
        /// component is requested.
        /// </summary>
        public ImageEvaluator(EvaluationRequest request, IImageEvaluationAggregator<T> aggregator)
            : base()
        {
            m_request = request;
            m_finalAggregator = aggregator;

            m_evaluationHandler = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(m_request.EvaluatorId);
            if (m_evaluationHandler == null)
            {
                throw new Exception("Necessary evaluator could not be loaded");
            }

            if (request.Component != null)
            {
                m_evaluationProperties = m_evaluationHandler.DetermineProperties(m_request.Settings[0], m_request.Extent.PixelSize, m_request.Storage.Extent.PixelType.Info().ComponentType);
            }
            else
            {
                m_evaluationProperties = m_evaluationHandler.DetermineProperties(m_request.Settings[0], m_request.Extent.PixelSize, m_request.Storage.Extent.PixelType);
            }
        }

        #region Analysis

        /// <summary>
        /// Only step 3 reports work, one unit.
        /// </summary>
        public override double RequiredWorkAmount(Extent extent, int step)
        {
            return step == 3 ? 1 : 0;
        }

        public override OperationResult PrepareBlocks(Block[,,] blocks, IProgressMonitor monitor)
        {
            // In this estimate, each loaded block costs the evaluator's per-voxel processing size
            // plus two more pixels' worth of bytes per voxel.
            Int32 voxelSize = m_evaluationProperties!.OverallVoxelSizeDuringProcessing;
            voxelSize += m_request.Extent.PixelType.Info().SizeInBytes * 2;

            // use between 1 and 1/2 threads for loading and evaluation
            Int32 concurrencyUpLimit = Math.Max(1, (Environment.ProcessorCount - 1) / 2);

            // use only as many threads as fit into memory
            Int64 concurrencyMemLimit = Memory.AvailableMemory() / (blocks[0, 0, 0].Volume * voxelSize);

            // at least one thread for loading and evaluation
            Int32 concurrency = (Int32)Math.Max(1, Math.Min(Math.Min(concurrencyUpLimit, blocks.Length), concurrencyMemLimit));

            // The memory limit assumes every block has the volume of the first block, and Math.Max
            // keeps at least one pipeline even when none fits. With 8 processors, (8 - 1) / 2 = 3
            // pipelines are allowed, and if block count and memory also permit 3, each filter is
            // limited to ceil(8 / 3) = 3 threads.
            Int32 threadCount = Math.Max(1, (Int32)Math.Ceiling((Double)Environment.ProcessorCount / concurrency));
            m_evaluationThreadLimit = m_evaluationHandler!.LimitNumberOfThreads(threadCount);

            m_evaluatedVolume = 0;
            m_index = 0;
            m_normalAggregator = ImageEvaluationAggregatorFactory.Create<T>();
            m_lowAggregator = ImageEvaluationAggregatorFactory.Create<T>();
            m_noneAggregator = ImageEvaluationAggregatorFactory.Create<T>();

            m_blocksToLoad = new BlockingCollection<BlockToEvaluate<T>>(concurrency);
            m_blocksToEvaluate = new BlockingCollection<BlockToEvaluate<T>>(concurrency);
            m_blocksToAggregate = new BlockingCollection<BlockToEvaluate<T>>();

            // Equal numbers of loader and evaluator tasks start here and wait on their queues
            // until ProcessBlock adds work.
            m_loadingTasks = Enumerable.Range(0, concurrency)
                .Select(i => Task.Factory.StartNew(() => LoadBlocks(m_blocksToLoad, m_blocksToEvaluate, monitor.Token))).ToArray();
            m_evaluationTasks = Enumerable.Range(0, concurrency)
                .Select(i => Task.Factory.StartNew(() => EvaluateBlocks(m_blocksToEvaluate, m_blocksToAggregate, monitor.Token))).ToArray();

            // The progress total is one unit per block. The aggregation task reports these units,
            // including blocks that are only skipped after the volume target is met.
            monitor.BeginTask(blocks.Length);
            m_aggregationTask = Task.Factory.StartNew(() => AggregateBlocks(m_blocksToAggregate, monitor));

            return OperationResult.Ok();
        }

        public override OperationResult ProcessBlock(Block block, IProgressMonitor monitor)
        {
            // Once enough volume has been counted, further blocks are not enqueued. This test is
            // strict, while the aggregation task stops at equality, so blocks arriving at exactly
            // RequiredVolume are still queued and later only counted for progress.
            if (m_evaluatedVolume > RequiredVolume)
            {
                return OperationResult.Ok();
            }

            monitor.BeginTask(1);

            try
            {
                // Indices increase in call order, and the aggregation task uses them to restore
                // that order. Add blocks while the load queue is full. If a loader has completed
                // the queue after a failure, or the token is cancelled, the exception is swallowed
                // and the block is dropped, and the failure surfaces in FinishBlocks.
                m_blocksToLoad.Add(new BlockToEvaluate<T> { Index = m_index++, Block = block }, monitor.Token);
            }
            catch (InvalidOperationException)
            {
                // cancel or complete was called on thebounded collection
            }
            catch (OperationCanceledException)
            {
                // cancel or complete was called on the cancellation token
            }

            monitor.Done();

            return monitor.Result();
        }

        private void LoadBlocks(BlockingCollection<BlockToEvaluate<T>> input, BlockingCollection<BlockToEvaluate<T>> output, System.Threading.CancellationToken token)
        {
            // Runs until cancellation or until the input is completed and drained. TryTake with an
            // infinite timeout returns false only in that completed state, while cancellation
            // throws and ends the loop.
            while (!token.IsCancellationRequested && !input.IsCompleted)
            {
                try
                {
                    if (input.TryTake(out var item, Timeout.Infinite, token))
                    {
                        // With a component set, only that component is read, which matches the
                        // component-type properties chosen in the constructor.
                        if (m_request.Component != null)
                        {
                            item.Data = VoxelDataLoader.ReadBlock(m_request.Storage, item.Block, m_request.Channel, m_request.Component, ProcessingProperties!, new NullProgressMonitor(token));
                        }
                        else
                        {
                            item.Data = VoxelDataLoader.ReadBlock(m_request.Storage, item.Block, m_request.Channel, ProcessingProperties!, new NullProgressMonitor(token));
                        }
                        output.Add(item, token);
                    }
                }
                catch (InvalidOperationException) when (output.IsAddingCompleted)
                {
                    // cancel or complete was called on thebounded collection
                }
                catch (OperationCanceledException)
                {
                    // cancel or complete was called on the cancellation token
                }
                catch (Exception)
                {
                    // Completing the input stops ProcessBlock and the other loaders from waiting
                    // forever. Rethrowing faults this task, so Task.WaitAll in FinishBlocks
                    // reports the error.
                    input.CompleteAdding();
                    throw;
                }
            }
        }

        private void EvaluateBlocks(BlockingCollection<BlockToEvaluate<T>> input, BlockingCollection<BlockToEvaluate<T>> output, System.Threading.CancellationToken token)
        {
            // Each evaluation task owns its own filter instance. It is initialized once and
            // finished in the outer finally block, even on failure or cancellation.
            var handler = m_evaluationHandler!.CreateInstance(m_request.Settings) as ImageEvaluationFilter;
            if (m_request.Component != null)
            {
                handler!.Initialize(m_request.Storage.Extent.PixelSize, m_request.Storage.Extent.PixelType.Info().ComponentType);
            }
            else
            {
                handler!.Initialize(m_request.Storage.Extent.PixelSize, m_request.Storage.Extent.PixelType);
            }
            try
            {
                while (!token.IsCancellationRequested && !input.IsCompleted)
                {
                    try
                    {
                        if (input.TryTake(out var item, Timeout.Infinite, token))
                        {
                            // The mode is decided from the loaded voxel data before the filter
                            // runs, and it later selects the aggregator.
                            item.SuitableForMode = ImageEvaluatorUtil.GetSuitableEvaluationMode(item.Data);

                            // A cancelled item is dropped here without reaching aggregation.
                            if (token.IsCancellationRequested)
                            {
                                return;
                            }

                            // Reports the estimated working set, per-voxel size times block
                            // volume, to the garbage collector for the duration of the filter
                            // call. GC.KeepAlive keeps the block data reachable until that
                            // pressure is removed.
                            var size = m_evaluationProperties!.OverallVoxelSizeDuringProcessing * item.Data.Volume;
                            GC.AddMemoryPressure(size);
                            try
                            {
                                BlockBounds blockBounds = RegionUtils.GetBounds(item.Block.Region, item.Block.Frame, m_request.Channel, m_request.Storage);
                                var result = handler.ProcessBlock(item.Data, blockBounds, new NullProgressMonitor(token));
                                if (result != null)
                                {
                                    // Only results of type T are kept, and Evaluation stays unset
                                    // when the filter returns null.
                                    item.Evaluation = result.OfType<T>().ToArray();
                                }

                                if (token.IsCancellationRequested)
                                {
                                    return;
                                }
                            }
                            finally
                            {
                                GC.KeepAlive(item.Data);
                                GC.RemoveMemoryPressure(size);
                            }
                            // Dropping the voxel buffer here lets it be collected while the item
                            // waits in the unbounded aggregate queue.
                            item.Data = null!;

                            output.Add(item, token);
                        }
                    }
                    catch (InvalidOperationException) when (output.IsAddingCompleted)
                    {
                        // cancel or complete was called on thebounded collection
                    }
                    catch (OperationCanceledException)
                    {
                        // cancel or complete was called on the cancellation token
                    }
                    catch (Exception)
                    {
                        input.CompleteAdding();
                        throw;
                    }
                }
            }
            finally
            {
                handler.Finish();
            }
        }

        /// <summary>
        /// A single task runs this method, so once the pipeline is running the three aggregators
        /// and m_evaluatedVolume change only here.
        /// </summary>
        private void AggregateBlocks(BlockingCollection<BlockToEvaluate<T>> input, IProgressMonitor monitor)
        {
            Int32 currentIndex = 0;
            Dictionary<Int32, BlockToEvaluate<T>> outOfOrder = new();
            while (!monitor.Token.IsCancellationRequested && !input.IsCompleted)
            {
                try
                {
                    if (input.TryTake(out BlockToEvaluate<T>? item, Timeout.Infinite, monitor.Token))
                    {
                        // After the target volume is met, the remaining items are only counted for
                        // progress.
                        if (m_evaluatedVolume >= RequiredVolume)
                        {
                            monitor.Worked();
                            continue;
                        }

                        // Results arrive in any order, so they are parked by Index and released as
                        // a contiguous run starting at currentIndex. If items arrive as 2, 0, 1,
                        // item 0 is processed when it arrives, and items 1 and 2 are processed
                        // together when 1 arrives.
                        outOfOrder[item.Index] = item;
                        while (outOfOrder.TryGetValue(currentIndex, out item))
                        {
                            outOfOrder.Remove(item.Index);

                            BlockBounds blockBounds = RegionUtils.GetBounds(item.Block.Region, item.Block.Frame, m_request.Channel, m_request.Storage);

                            switch (item.SuitableForMode)
                            {
                                case EvaluationIntensityMode.Normal:
                                    m_normalAggregator.Aggregate(item.Evaluation!, blockBounds.Volume);
                                    break;
                                case EvaluationIntensityMode.Low:
                                    m_lowAggregator.Aggregate(item.Evaluation!, blockBounds.Volume);
                                    break;
                                // This pattern case matches only None and acts like a plain case
                                // label.
                                case EvaluationIntensityMode ml when item.SuitableForMode == EvaluationIntensityMode.None:
                                    m_noneAggregator.Aggregate(item.Evaluation!, blockBounds.Volume);
                                    break;
                            }

                            // Blocks of every listed mode are aggregated, but only those whose
                            // mode compares at or below IntensityMode add their bounds volume
                            // toward RequiredVolume.
                            if (item.SuitableForMode <= IntensityMode)
                            {
                                m_evaluatedVolume += blockBounds.Volume;

                                // On reaching the target, the parked items are credited to
                                // progress and discarded.
                                if (m_evaluatedVolume >= RequiredVolume)
                                {
                                    monitor.Worked(outOfOrder.Count);
                                    outOfOrder.Clear();
                                    break;
                                }
                            }

                            monitor.Worked();
                            currentIndex++;
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    // cancel or complete was called on thebounded collection
                }
                catch (OperationCanceledException)
                {
                    // cancel or complete was called on the cancellation token
                }
            }
            monitor.Done();
        }

        public override OperationResult FinishBlocks(Block[,,] blocks, bool cleanUpOnly, IProgressMonitor monitor)
        {
            // The stages shut down in pipeline order, and each queue is completed only after its
            // producers have finished, so a loader or evaluator does not lose an item to an
            // already completed output queue. Errors from all stages are collected and returned
            // before any result is merged.
            try
            {
                var result = OperationResult.Ok();

                // signal no more loading blocks
                m_blocksToLoad.CompleteAdding();
                try
                {
                    Task.WaitAll(m_loadingTasks);
                }
                catch (Exception ex)
                {
                    result += OperationResult.Error(ex.Message, ex);
                }

                // signal no more evaluating blocks
                m_blocksToEvaluate.CompleteAdding();
                try
                {
                    Task.WaitAll(m_evaluationTasks);
                }
                catch (Exception ex)
                {
                    result += OperationResult.Error(ex.Message, ex);
                }

                // signal no more blocks to aggregate
                m_blocksToAggregate.CompleteAdding();
                try
                {
                    Task t = m_aggregationTask;
                    Task.WaitAll(t);
                }
                catch (Exception ex)
                {
                    result += OperationResult.Error(ex.Message, ex);
                }

                if (result.IsError)
                {
                    return result;
                }

                // Falls back when too little suitable data was gathered. With IntensityMode
                // Normal, RequiredNormalVolume 1000, RequiredLowVolume 800, 600 normal voxels and
                // 300 low voxels, 600 < 1000 drops the mode to Low. Then 900 >= 800 keeps Low, so
                // normal and low results are merged and none results are not.
                EvaluationIntensityMode intensityMode = IntensityMode;

                if (intensityMode == EvaluationIntensityMode.Normal
                    && m_normalAggregator.GetVoxelCount() < RequiredNormalVolume)
                {
                    intensityMode = EvaluationIntensityMode.Low;
                }

                if (intensityMode == EvaluationIntensityMode.Low
                    && m_normalAggregator.GetVoxelCount() + m_lowAggregator.GetVoxelCount() < RequiredLowVolume)
                {
                    intensityMode = EvaluationIntensityMode.None;
                }

                // Normal results are merged whenever any exist, whatever the mode, and empty
                // aggregators are skipped.
                if (m_normalAggregator.GetVoxelCount() > 0)
                {
                    m_finalAggregator.Aggregate(m_normalAggregator.GetEvaluation(), m_normalAggregator.GetVoxelCount());
                }

                if (intensityMode >= EvaluationIntensityMode.Low
                    && m_lowAggregator.GetVoxelCount() > 0)
                {
                    m_finalAggregator.Aggregate(m_lowAggregator.GetEvaluation(), m_lowAggregator.GetVoxelCount());
                }

                if (intensityMode >= EvaluationIntensityMode.None
                    && m_noneAggregator.GetVoxelCount() > 0)
                {
                    m_finalAggregator.Aggregate(m_noneAggregator.GetEvaluation(), m_noneAggregator.GetVoxelCount());
                }
            }
            finally
            {
                // Runs even when a stage failed, returning the thread limit acquired in
                // PrepareBlocks.
                m_evaluationHandler!.ReleaseNumberOfThreadsLimit(m_evaluationThreadLimit);
                m_evaluationThreadLimit = ThreadLimit.None;
            }

            return monitor.Result();
        }

        #endregion

    }
}
