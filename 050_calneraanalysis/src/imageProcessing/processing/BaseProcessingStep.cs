/*
 * Shared base for processing steps and strategies. It caps thread use against
 * Memory.AvailableProcessors() and builds ParallelOptions from that cap plus a cancellation token.
 * It also reports work amounts per numbered step, which Strategy.Run adds up to size progress.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using calnera.analysis.core;
using calnera.analysis.utils;

namespace calnera.analysis.imageProcessing.processing
{
    /// <summary>
    /// Base class for a image processing operation.
    /// Provides common functionality  to be used by processing operations.
    /// </summary>
    public abstract class BaseProcessingStep : IProcessingStep
    {
        /// <summary>
        /// Zero or negative means no explicit cap, so the default -1 lets
        /// GetAvailableNumberOfThreads use every available processor.
        /// </summary>
        public int MaximumNumberOfThreads { get; set; } = -1;

        public const double BasicComplexity = 1;
        public const double BaseLabelingComplexity = 1;
        public const double RegionMaskWorkingComplexity = 0.05;
        public const double IntensityLoadingComplexityFactor = 5;
        public const double SeedLoadingComplexity = 0.1;

        public virtual double RequiredWorkAmount(Extent extent, int step = 0)
        {
            // By default only step 4, the per-block processing, carries work, and every other step
            // reports 0.
            if (step == 4)
                return BasicComplexity;
            return 0;
        }

        protected int GetAvailableNumberOfThreads()
        {
            if (MaximumNumberOfThreads <= 0)
                return Memory.AvailableProcessors();
            // A cap of 4 on 8 processors gives 4, and a cap of 16 on 8 processors gives 8.
            return Math.Min(MaximumNumberOfThreads, Memory.AvailableProcessors());
        }

        protected ParallelOptions CurrentParallelOptions(CancellationToken token)
        {
            return new ParallelOptions { MaxDegreeOfParallelism = GetAvailableNumberOfThreads(), CancellationToken = token };
        }
    }
}
