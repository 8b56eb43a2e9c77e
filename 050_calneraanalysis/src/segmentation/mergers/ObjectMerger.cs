/*
 * Merges a three-dimensional grid of segmentation blocks into the block at index [0,0,0], joining
 * objects that cross block borders. MergeBlocks first calls Initialize, which stores the grid,
 * monitor and dimensions in fields and hands the first block's request to the calculators and
 * validator. It then merges along X into the first block of each column, along Y into the first
 * block of each plane, and finally along Z. Finish clears the shared state even on cancellation or
 * error. Each pairwise merge delegates to BlockWiseStrategy; afterwards the first block absorbs
 * the second block's regions and the second is left with no objects.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.segmentation.mergers.overlapcalculators;
using calnera.analysis.segmentation.mergers.strategies;
using calnera.analysis.segmentation.mergers.validators;
using calnera.analysis.segmentation.strategies;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;
using System.Linq;
using System.Threading;


namespace calnera.analysis.segmentation.mergers
{
    public class ObjectMerger : BaseProcessingStep
    {
        #region public properties
        public MergingStrategy BlockWiseStrategy { get; set; } = new MergingStrategy();

        public PlaneWiseMergingStrategy PlaneWiseStrategy { get; set; }

        public OverlapCalculator OverlapCalculator { get; set; } = new IntersectionBasedOverlapCalculator();

        public OverlapCalculator TouchingCalculator { get; set; }

        public MergingValidator Validator { get; set; } = new MergingValidator();

        #endregion

        /// <summary>
        /// Decides the tag of a merged object from the two masks being joined; the default keeps
        /// the first mask's tag.
        /// </summary>
        public System.Func<RegionMask3D, RegionMask3D, object> AggregateFunction = AggregateTakeFirst;
        private static object AggregateTakeFirst (RegionMask3D r1, RegionMask3D r2)
        {
            return r1.Tag;
        }

        #region protected fields

        protected IProgressMonitor m_monitor;
        protected int m_progress;
        protected SegmentationBlock[,,] m_blocks;
        protected int m_dimX;
        protected int m_dimY;
        protected int m_dimZ;

        #endregion


        #region public methods

        public virtual int MinimalOverlap
        {
            // Delegates to the overlap calculator; subclasses may override it, as
            // TouchingObjectMerger does with zero.
            get { return OverlapCalculator.MinimalOverlap; }
        }

        /// <summary>
        /// Ignores the extent and storage and returns MinimalOverlap, so overriding that property
        /// also changes this result.
        /// </summary>
        public virtual int GetMinimalOverlap(Extent extent, VoxelStorage storage)
        {
            return MinimalOverlap;
        }

        /// <summary>
        /// Estimates the work for one merging step as 20 times the sum of the calculator's cost
        /// and, when the calculator or validator demands validation, the validator's cost. The
        /// plane-wise step uses TouchingCalculator when it is set, and any other step yields zero.
        /// </summary>
        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            double bigHeuristicFactor = 20.0;
            var calculator = OverlapCalculator;

            switch ((ObjectMergingStep)step)
            {
                case ObjectMergingStep.BlockWise:
                    calculator = OverlapCalculator;
                    break;
                case ObjectMergingStep.PlaneWise:
                    calculator = TouchingCalculator ?? OverlapCalculator;
                    break;
                default:
                    return 0.0;
            }
            var validationRequired = calculator.ValidationRequired || Validator.ValidationMandatory;
            return bigHeuristicFactor * ((validationRequired ? Validator.RequiredWorkAmount(extent, 0) : 0.0) + calculator.RequiredWorkAmount(extent, 0));
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Must run before any merge: the calculators and validator take their Request from the
        /// first block's input, so the grid needs at least one block.
        /// </summary>
        void Initialize(SegmentationBlock[,,] blocks, IProgressMonitor monitor)
        {
            m_monitor = monitor;
            m_progress = 0;
            m_blocks = blocks;
            m_dimX = blocks.GetLength(0);
            m_dimY = blocks.GetLength(1);
            m_dimZ = blocks.GetLength(2);
            OverlapCalculator.Request = m_blocks[0, 0, 0].Request.Input;
            if (TouchingCalculator != null) TouchingCalculator.Request = OverlapCalculator.Request;
            Validator.Request = OverlapCalculator.Request;
        }

        /// <summary>
        /// Drops the grid, monitor and requests so the merger holds no references between runs; it
        /// is called from the finally block of MergeBlocks.
        /// </summary>
        void Finish()
        {
            m_blocks = null;
            m_monitor = null;
            m_dimX = 0;
            m_dimY = 0;
            m_dimZ = 0;
            OverlapCalculator.Request = null;
            if (TouchingCalculator != null) TouchingCalculator.Request = null;
            Validator.Request = null;
        }

        public virtual OperationResult MergeBlocks(SegmentationBlock[,,] blocks, IProgressMonitor monitor)
        {
            Initialize(blocks, monitor);
            // Total work is one step per pairwise merge: for a 3×2×2 grid, 2·2·2 = 8 column
            // merges, 1·2 = 2 row merges and 1 slice merge give 11.
            monitor.BeginTask("Merge blocks", (m_dimX - 1) * m_dimY * m_dimZ + (m_dimY - 1) * m_dimZ + (m_dimZ - 1));
            try
            {
                var options = new System.Threading.Tasks.ParallelOptions();
                options.CancellationToken = monitor.Token;
                options.MaxDegreeOfParallelism = GetAvailableNumberOfThreads();
                // Columns and rows touch disjoint blocks, so they can run concurrently, but the
                // calculators and validator are shared, so parallelism drops to one thread unless
                // all of them report multithreading safety.
                var mergeSafe = Validator.IsMultiThreadingSafe && OverlapCalculator.IsMultiThreadingSafe && (TouchingCalculator == null || TouchingCalculator.IsMultiThreadingSafe);
                var rowOptions = new System.Threading.Tasks.ParallelOptions { CancellationToken = monitor.Token, MaxDegreeOfParallelism = mergeSafe ? options.MaxDegreeOfParallelism : 1 };
                // The index runs over all dimY·dimZ X-lines. X-merges finish before Y and Y before
                // Z, because each stage reads the blocks the previous stage filled.
                System.Threading.Tasks.Parallel.For(0, m_dimY * m_dimZ, rowOptions, MergeColumns);
                // A canceled worker only returns early, so the flag is checked between stages to
                // stop before the next stage starts.
                if (monitor.IsCanceled) return OperationResult.Canceled();
                System.Threading.Tasks.Parallel.For(0, m_dimZ, rowOptions, MergeRows);
                if (monitor.IsCanceled) return OperationResult.Canceled();
                MergeSlices(options);
                if (monitor.IsCanceled) return OperationResult.Canceled();
                return OperationResult.Ok();
            }
            catch (System.OperationCanceledException)
            {
                // Parallel.For throws when the token fires; this is reported as cancellation
                // instead of propagating.
                return OperationResult.Canceled();
            }
            finally
            {
                Finish();
            }
        }

        protected virtual void MergeColumns(int column)
        {
            // Decodes the flat index: with dimY = 2, column 3 gives yi = 1 and zi = 1. Blocks
            // along X are folded one by one into block [0, yi, zi], stopping at the first result
            // that is not Ok.
            var yi = column % m_dimY;
            var zi = column / m_dimY;
            var block1 = m_blocks[0, yi, zi];
            for (var xi = 1; xi < m_dimX; ++xi)
            {
                var block2 = m_blocks[xi, yi, zi];
                if (!MergeBlocks(block1, block2, OverlapType.TouchingXAxis, m_monitor).IsOk) return;
                // Interlocked because several columns may increment the shared counter at once.
                Interlocked.Increment(ref m_progress);
                m_monitor.SetWorkDone(m_progress);
                if (m_monitor.IsCanceled) return;
            }
        }

        protected virtual void MergeRows(int zi)
        {
            // Runs after all columns, so each [0, yi, zi] already holds its whole X-line; these
            // are folded along Y into [0, 0, zi].
            var block1 = m_blocks[0, 0, zi];
            for (var yi = 1; yi < m_dimY; ++yi)
            {
                var block2 = m_blocks[0, yi, zi];
                if (!MergeBlocks(block1, block2, OverlapType.TouchingYAxis, m_monitor).IsOk) return;
                Interlocked.Increment(ref m_progress);
                m_monitor.SetWorkDone(m_progress);
                if (m_monitor.IsCanceled) return;
            }
        }

        protected virtual void MergeSlices(System.Threading.Tasks.ParallelOptions options)
        {
            // A single plane has nothing to merge along Z.
            if (m_dimZ <= 1) return;
            var mergedBlock = m_blocks[0, 0, 0];
            // The plane-wise strategy is used only when it is set and the merged block is one
            // voxel deep; it handles all planes in one call instead of pairwise.
            if (PlaneWiseStrategy != null && mergedBlock.Region.Depth == 1)
            {
                Validator.Initialize();
                try
                {
                    // Results go into the first block. The loop that follows unions every plane's
                    // regions into that block and empties the others, matching the state that
                    // pairwise merging leaves.
                    mergedBlock.Objects = PlaneWiseStrategy.MergePlanes(Enumerable.Range(0, m_dimZ).Select(zi => m_blocks[0, 0, zi]).ToArray(), OverlapType.TouchingZAxis, TouchingCalculator ?? OverlapCalculator, Validator, AggregateFunction, m_monitor);
                    if (m_monitor.IsCanceled) return;
                    for (var zi = 1; zi < m_dimZ; ++zi)
                    {
                        var block2 = m_blocks[0, 0, zi];
                        mergedBlock.Region = ImageRegion.Union(mergedBlock.Region, block2.Region);
                        mergedBlock.RegionWithoutBorder = ImageRegion.Union(mergedBlock.RegionWithoutBorder, block2.RegionWithoutBorder);
                        block2.Objects = new System.Collections.Generic.List<RegionMask3D>();
                    }
                }
                finally
                {
                    Validator.Finish();
                }
            }
            else
            {
                // Parallel safety is judged from the first two slices only; the touching
                // calculator is chosen when they do not intersect.
                if ((options.MaxDegreeOfParallelism > 1) && CanMergeSliceInParallel(m_blocks[0, 0, 0], m_blocks[0, 0, 1]))
                {
                    MergeSlicesParallel(options);
                }
                else
                {
                    MergeSlicesSequential();
                }
            }

        }

        protected bool CanMergeSliceInParallel(SegmentationBlock block1, SegmentationBlock block2)
        {
            if (!Validator.IsMultiThreadingSafe)
            {
                return false;
            }
            // Mirrors the calculator choice in MergeBlocks: TouchingCalculator is used for
            // non-intersecting regions when set.
            var calculator = OverlapCalculator;
            ImageRegion intersection = default;
            if (!block1.Region.Intersects(block2.Region, out intersection) && TouchingCalculator != null)
            {
                calculator = TouchingCalculator;
            }
            return calculator.IsMultiThreadingSafe;
        }
        /// <summary>
        /// Merges slices as a tree: each round folds the pairs (0,1), (2,3)… into their first
        /// block, so 5 slices go 5 → 3 → 2 → 1 in three rounds. Pairs within a round share no block
        /// and run concurrently. Each merge gets its own NullProgressMonitor, so progress is not
        /// advanced here and merge results are discarded.
        /// </summary>
        protected void MergeSlicesParallel(System.Threading.Tasks.ParallelOptions options)
        {
            var blocksToMerge = new System.Collections.Generic.List<SegmentationBlock>();
            for (var zi = 0; zi < m_dimZ; ++zi) blocksToMerge.Add(m_blocks[0, 0, zi]);
            while (blocksToMerge.Count > 1) // logarithmic merging
            {
                System.Threading.Tasks.Parallel.For(0, blocksToMerge.Count / 2, options, i =>
                {
                    var block1 = blocksToMerge[i * 2];
                    var block2 = blocksToMerge[i * 2 + 1];
                    _ = MergeBlocks(
                        block1, block2,
                        OverlapType.TouchingZAxis,
                        new calnera.ImageAbstraction.NullProgressMonitor(options.CancellationToken)).IsOk;
                });
                var mergedBlocks = blocksToMerge;
                blocksToMerge = new System.Collections.Generic.List<SegmentationBlock>();
                // Stepping by two keeps the left block of each pair, plus the trailing unpaired
                // block when the count is odd.
                for (var i = 0; i < mergedBlocks.Count; i += 2)
                    blocksToMerge.Add(mergedBlocks[i]); // only every second block remains
            }
        }

        protected void MergeSlicesSequential()
        {
            // Folds each slice into [0,0,0] in order, stopping at the first result that is not Ok
            // or on cancellation.
            var block1 = m_blocks[0, 0, 0];
            for (var zi = 1; zi < m_dimZ; ++zi)
            {
                var block2 = m_blocks[0, 0, zi];
                if (!MergeBlocks(block1, block2, OverlapType.TouchingZAxis, m_monitor).IsOk) return;
                Interlocked.Increment(ref m_progress);
                m_monitor.SetWorkDone(m_progress);
                if (m_monitor.IsCanceled) return;
            }
        }

        /// <summary>
        /// Merges block2 into block1: block1 receives the strategy's object list and the union of
        /// both regions, while block2 keeps its region but loses its objects.
        /// </summary>
        protected OperationResult MergeBlocks(
            SegmentationBlock block1, SegmentationBlock block2, OverlapType possibleType,
            IProgressMonitor monitor)
        {
            ImageRegion intersectionRegion = default;
            var calculator = OverlapCalculator;
            // Intersecting regions turn a Touching type into the matching Overlapping type, and
            // the actual intersection becomes the search region.
            if (block1.Region.Intersects(block2.Region, out intersectionRegion))
            {
                possibleType = possibleType switch
                {
                    OverlapType.TouchingXAxis => OverlapType.OverlappingXAxis,
                    OverlapType.TouchingYAxis => OverlapType.OverlappingYAxis,
                    OverlapType.TouchingZAxis => OverlapType.OverlappingZAxis,
                    _ => possibleType,
                };
            }
            else
            {
                // Without an intersection, the search region is a slab two voxels thick, starting
                // at block1's Right, Bottom or Back edge along the merge axis and spanning
                // block1's other two extents; other types leave it default.
                switch (possibleType)
                {
                    case OverlapType.TouchingXAxis:
                        intersectionRegion = new ImageRegion(block1.Region.Right, block1.Region.Top, block1.Region.Front, 2, block1.Region.Height, block1.Region.Depth);
                        break;
                    case OverlapType.TouchingYAxis:
                        intersectionRegion = new ImageRegion(block1.Region.Left, block1.Region.Bottom, block1.Region.Front, block1.Region.Width, 2, block1.Region.Depth);
                        break;
                    case OverlapType.TouchingZAxis:
                        intersectionRegion = new ImageRegion(block1.Region.Left, block1.Region.Top, block1.Region.Back, block1.Region.Width, block1.Region.Height, 2);
                        break;
                }
                // Touching blocks use TouchingCalculator when it is set, otherwise the overlap
                // calculator.
                if (TouchingCalculator != null)
                {
                    calculator = TouchingCalculator;
                }
            }
            // Initialize and Finish bracket each strategy call, so validators can build and drop
            // their per-merge state.
            Validator.Initialize();
            try
            {
                block1.Objects = BlockWiseStrategy.MergeBlocks(block1, block2, possibleType, intersectionRegion, calculator, Validator, AggregateFunction, monitor);
            }
            finally
            {
                Validator.Finish();
            }
            block1.Region = ImageRegion.Union(block1.Region, block2.Region);
            block1.RegionWithoutBorder = ImageRegion.Union(block1.RegionWithoutBorder, block2.RegionWithoutBorder);
            block2.Objects = new System.Collections.Generic.List<RegionMask3D>();
            // Cancellation is reported only after the regions are joined and block2 is emptied.
            if (monitor.IsCanceled) return OperationResult.Canceled();
            return OperationResult.Ok();
        }
        #endregion
    }
}
