/*
 * Splits the working extent into fixed-size blocks that match a model's expected block shape and
 * overlap. For deep-learning labelers it runs labeling and object creation as a two-task pipeline.
 * IsTilingRequired and SplitFrame use the same effective block size, which depends on
 * UseOutsideBorder. LabelBlocks groups the blocks into batches. A producer task labels each batch
 * and pushes the results into a bounded BlockingCollection, and a consumer task creates objects
 * for each labeled block and publishes it. The AdditionalLabelInformation of each label result is
 * freed once the consumer handles its tile, or for the whole batch when the batch fails.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using calnera.analysis.core;
// using calnera.analysis.imageProcessing.dataStructures;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.strategies;
// using calnera.analysis.segmentation.strategies.requests;
using calnera.ImageAbstraction;
using calnera.processing.settings;

namespace calnera.analysis.operations.dl
{
    public class FixedSizeStrategy : Strategy
    {
        /// <summary>
        /// When true, each axis of the block size shrinks by twice the overlap and the splitter
        /// gets zero overlap. For example, block X 128 with overlap 16 gives a step of 96.
        /// </summary>
        public bool UseOutsideBorder = false;

        public ModelShape ModelExpectedBlockSize
        {
            get;
            set;
        }

        public Point ModelExpectedOverlap
        {
            get;
            set;
        }

        protected override IRegionSplitter SplitFrame(SegmentationRequest request, Extent workingExtent, int frame)
        {
            var workingImageRegion = workingExtent.ToImageRegion();
            var completeBoundsImageRegion = workingExtent.CompleteBounds.ToImageRegion();

            if(UseOutsideBorder)
            {
                // Example: size 128 and overlap 16 on an axis pass 96 with overlap 0; the else
                // branch passes 128 with overlap 16.
                return new FixedRegionSplitter(completeBoundsImageRegion, workingImageRegion, ModelExpectedBlockSize.X - 2 * ModelExpectedOverlap.X, ModelExpectedBlockSize.Y - 2 * ModelExpectedOverlap.Y, ModelExpectedBlockSize.Z - 2 * ModelExpectedOverlap.Z, 0, 0, 0)
                {
                    MaximumParallelProcessorCount = this.MaximumNumberOfThreads
                };
            }
            else
            {
                return new FixedRegionSplitter(completeBoundsImageRegion, workingImageRegion, ModelExpectedBlockSize.X, ModelExpectedBlockSize.Y, ModelExpectedBlockSize.Z, ModelExpectedOverlap.X, ModelExpectedOverlap.Y, ModelExpectedOverlap.Z)
                {
                    MaximumParallelProcessorCount = this.MaximumNumberOfThreads
                };
            }
        }

        /// <summary>
        /// Tiling is needed only when some axis of the cropped bounds exceeds the effective block
        /// size used by SplitFrame; an equal size still fits in one block. With an effective size
        /// of 96, 96 fits and 97 needs tiling.
        /// </summary>
        protected override bool IsTilingRequired(SegmentationRequest request, Extent workingExtent)
        {
            if(UseOutsideBorder)
            {
                if ((workingExtent.CroppedBounds.SizeX) > (ModelExpectedBlockSize.X - 2 * ModelExpectedOverlap.X)
                    || (workingExtent.CroppedBounds.SizeY) > (ModelExpectedBlockSize.Y - 2 * ModelExpectedOverlap.Y)
                    || (workingExtent.CroppedBounds.SizeZ) > (ModelExpectedBlockSize.Z - 2 * ModelExpectedOverlap.Z))
                {
                    return true;
                }
            }
            else
            {
                if ((workingExtent.CroppedBounds.SizeX) > (ModelExpectedBlockSize.X)
                    || (workingExtent.CroppedBounds.SizeY) > (ModelExpectedBlockSize.Y)
                    || (workingExtent.CroppedBounds.SizeZ) > (ModelExpectedBlockSize.Z))
                {
                    return true;
                }
            }
 
            return false;
        }

        /// <summary>
        /// The labeler, creator and request are taken from blocks[0,0,0] and used for all blocks,
        /// so an empty array throws an index exception here.
        /// </summary>
        protected override OperationResult LabelBlocks(SegmentationBlock[,,] blocks, Extent workingExtent, IProgressMonitor monitor)
        {
            if(!(blocks[0,0,0].Request.Labeler is DLSegmentationLabeler))
            {
                return base.LabelBlocks(blocks, workingExtent, monitor);
            }
            DLSegmentationLabeler dLLabeler = blocks[0, 0, 0].Request.Labeler as DLSegmentationLabeler;
            var objectCreator = blocks[0,0,0].Request.Creator;
            
            OperationResult result = OperationResult.Ok();

            var request = blocks[0,0,0].Request;


            GetLabelBlockAmount(request, workingExtent);
            request.Publisher.RequiredWorkAmount(workingExtent);

            // The creator is limited to one thread when the labeler reports a GPU session; the
            // finally block restores both limits to -1.
            request.Creator.MaximumNumberOfThreads =  dLLabeler.IsGPUSession ?  1 : -1;
            request.Publisher.MaximumNumberOfThreads = -1;

            var bx = blocks.GetLength(0);
            var by = blocks.GetLength(1);
            var bz = blocks.GetLength(2);
            var blockTotalCount = bx * by * bz;
            var batchsize = dLLabeler.InferenceInfo.CustomNumOfBatch;

            try
            {
                // Each block counts two work units: one for object creation and one for
                // publishing, matching the two SubProgressMonitor(monitor, 1) calls.
                monitor.BeginTask("Process blocks", blockTotalCount * 2);

                // Cast flattens the 3D array with the last index varying fastest. Example: 10
                // blocks with batch size 4 give batches of 4, 4 and 2. Only the producer task
                // touches this queue.
                Queue<SegmentationBlock[]> batchesToLabel = new Queue<SegmentationBlock[]>(Chunk(blocks.Cast<SegmentationBlock>(), batchsize));
                // The bounded capacity makes Add block once twice the batch size of labeled blocks
                // wait for the consumer, which limits how far labeling runs ahead.
                BlockingCollection<LabeledBlock> labeledBlocks = new BlockingCollection<LabeledBlock>(batchsize*2);

                OperationResult labelResult = OperationResult.Ok();
                // CompleteAdding in finally lets the consumer loop end even if LabelBatch throws
                // or a batch fails.
                var labelTask = Task.Factory.StartNew(() =>
                {
                    try
                    {
                    while (batchesToLabel.Count > 0)
                    {
                        // Results accumulate with +=, and the first non-OK batch stops further
                        // labeling.
                        labelResult += LabelBatch(dLLabeler, batchesToLabel.Dequeue(), labeledBlocks, monitor.Token);
                        if (!labelResult.IsOk)
                        {
                            break;
                        }
                    }
                    }
                    finally
                    {
                    labeledBlocks.CompleteAdding();
                    }
                });
                OperationResult creatorResult = OperationResult.Ok();

                var creatorTask = Task.Factory.StartNew(() =>
                {
                    // TryTake without a timeout returns at once, so this loop keeps polling until
                    // IsCompleted, which holds only after CompleteAdding and once the collection
                    // is drained.
                    while (!labeledBlocks.IsCompleted)
                    {
                        LabeledBlock tile;
                        if (labeledBlocks.TryTake(out tile))
                        {
                            try
                            {
                                // After cancellation, taken tiles are neither created nor
                                // published, but their label information is still freed.
                                if (!monitor.IsCanceled)
                                {
                                    var objectCreatorRequest = new ObjectCreatorRequest();
                                    objectCreatorRequest.Region = tile.Block.Region;
                                    objectCreatorRequest.RegionWithoutBorder = tile.Block.RegionWithoutBorder;
                                    objectCreatorRequest.Labels = tile.LabelerRequest.Labels;
                                    objectCreatorRequest.LabelCount = tile.LabelerRequest.LabelCount;
                                    objectCreatorRequest.AdditionalLabelInformation = tile.LabelerRequest.AdditionalLabelInformation;

                                    creatorResult += objectCreator.Process(objectCreatorRequest, new SubProgressMonitor(monitor, 1));
                                    tile.Block.Objects = objectCreatorRequest.Objects;
                                    if(!creatorResult.IsOk)
                                    {
                                        // A failed creation skips publishing this tile, but later
                                        // tiles still go through creation.
                                        continue;
                                    }
                                    result += PublishBlock(tile.Block, workingExtent, true, new SubProgressMonitor(monitor, 1));
                                }
                            }
                            catch (Exception)
                            {
                                // Marks the collection complete so the consumer loop can end, then
                                // rethrows; Task.WaitAll surfaces the exception wrapped in an
                                // AggregateException.
                                labeledBlocks.CompleteAdding();
                                throw;
                            }
                            finally
                            {
                                // Runs for every taken tile, whether it was published, skipped,
                                // canceled or failed.
                                dLLabeler.FreeAdditionalLabelInformation(tile.LabelerRequest.AdditionalLabelInformation);
                            }
                        }
                    }
                });

                // Blocks until both tasks finish; the publish, label and creator results are then
                // combined.
                Task.WaitAll(labelTask, creatorTask);
                result = result + labelResult + creatorResult;
                return result;
            }
            catch (OperationCanceledException)
            {
                return OperationResult.Canceled();
            }
            finally
            {
                // Restores both thread limits on every exit path, including cancellation.
                request.Creator.MaximumNumberOfThreads = -1;
                request.Publisher.MaximumNumberOfThreads = -1;
            }
        }

        /// <summary>
        /// Builds one LabelerRequest per tile from the tile's input, region, frame and plane-wise
        /// flag, then runs them as one batch. On failure it frees every request's label information
        /// and adds nothing. On success it adds the pairs in order, with index i linking a tile to
        /// its request, and Add may block while the collection is full.
        /// </summary>
        private OperationResult LabelBatch(DLSegmentationLabeler labeler, SegmentationBlock[] tiles, BlockingCollection<LabeledBlock> labeledBlocks, System.Threading.CancellationToken token)
        {
            var labelerRequests = tiles.Select(tile => new LabelerRequest() { InputVoxelStorage = tile.Request.Input.InputVoxelStorage, Block = new Block(tile.Region, tile.Frame, tile.PerformPlaneWise), Channels = tile.Request.Input.InputChannels, CalculatePreview = tile.Request.Input.CalculatePreview, StorePreviewVoxelData = tile.Request.Input.StorePreviewVoxelData, PreviewResult = tile.Request.Input.PreviewResult }).ToArray();

            
            OperationResult result = labeler.RunBatch(labelerRequests, token);
            if(!result.IsOk)
            {
                foreach (var lReq in labelerRequests)
                {
                    labeler.FreeAdditionalLabelInformation(lReq.AdditionalLabelInformation);
                }

                return result;
            }
            for (int i = 0; i < tiles.Length; i++)
            {
                labeledBlocks.Add(new LabeledBlock() { Block = tiles[i], LabelerRequest = labelerRequests[i] });
            }
            
            return OperationResult.Ok();
        }

        /// <summary>
        /// Yields arrays of up to size items, and only the last may be shorter. Example: five items
        /// with size 2 give [a,b], [c,d], [e]; an empty source yields nothing.
        /// </summary>
        private static IEnumerable<TSource[]> Chunk<TSource>(IEnumerable<TSource> source, int size)
        {
            using (IEnumerator<TSource> enumerator = source.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    yield break;
                }

                List<TSource> chunk = new List<TSource>();
                while (true)
                {
                    do
                    {
                        chunk.Add(enumerator.Current);
                    }
                    while (chunk.Count < size && enumerator.MoveNext());

                    yield return chunk.ToArray();

                    // A short chunk means the source ran out. Otherwise MoveNext either ends the
                    // sequence (four items, size 2) or positions the next item that the do loop
                    // adds first.
                    if (chunk.Count < size || !enumerator.MoveNext())
                    {
                        yield break;
                    }
                    chunk.Clear();
                }
            }
        }

        /// <summary>
        /// Carries a block together with the labeler request holding its labels from the producer
        /// task to the consumer task.
        /// </summary>
        private class LabeledBlock
        {
            public SegmentationBlock Block;
            public LabelerRequest LabelerRequest;
        }
    }
}
