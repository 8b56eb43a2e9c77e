/*
 * Base for intensity labelers whose settings depend on an image evaluation computed before
 * labeling. PreparationRange sets how much image one evaluation covers: the whole image set in
 * Prepare, one time point in PrepareFrame, or each plane of the frame in PrepareFrame. Evaluations
 * go into a buffer that GetProcessingSettings and GetBlockProcessingSettings read back to build
 * settings. Prepare and Finish clear the buffer, so evaluations do not carry over between runs.
 */
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.processing.settings;

namespace calnera.analysis.segmentation.labelers
{
    public abstract class PreparationIntensityBasedLabeler<PreparationEvaluation> : IntensityBasedLabeler, IPreparationProcessingStep where PreparationEvaluation : ImageEvaluation
    {
        PreparationEvaluationBuffer<PreparationEvaluation> m_preparationEvaluationBuffer = new PreparationEvaluationBuffer<PreparationEvaluation>();

        /// <summary>
        /// Time point is the default range; changing it invalidates the cached processing
        /// properties.
        /// </summary>
        PreparationRange m_preparation = PreparationRange.TimePoint;
        public PreparationRange PreparationRange
        {
            get { return m_preparation; }
            set
            {
                if (m_preparation != value)
                {
                    m_preparation = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public override bool CanPerformIn3D
        {
            get
            {
                // In plane mode each plane gets its own evaluation, and 3D processing is reported
                // as unavailable.
                return PreparationRange != PreparationRange.Plane;
            }
        }

        protected abstract OperationResult Evaluate(VoxelStorage storage, Extent extent, ChannelIdentifierWithComponent[] channels,
            ProcessingFlags processingFlags, out PreparationEvaluation evaluation, IProgressMonitor monitor);

        protected PreparationIntensityBasedLabeler(string filterId) : base(filterId)
        {
        }

        public override double RequiredWorkAmount(Extent extent, int step)
        {
            // Preparation work lands in step 1 for the image-set range and in step 2 otherwise,
            // weighted by SeedLoadingComplexity; labeling is step 4 at one unit.
            switch (step)
            {
                case 1:
                    if (PreparationRange != PreparationRange.ImageSet)
                        return 0;

                    return SeedLoadingComplexity;
                case 2:
                    if (PreparationRange == PreparationRange.ImageSet)
                        return 0;

                    return SeedLoadingComplexity;
                case 4:
                    return 1;
                default:
                    return 0.0;
            }
        }

        protected override bool RequiresBlockWiseInitialization
        {
            get
            {
                // Only plane mode asks for block-wise initialization, matching the per-plane
                // settings chosen in GetBlockProcessingSettings.
                return PreparationRange == PreparationRange.Plane;
            }
        }

        public override OperationResult Prepare(VoxelStorage storage, Extent extent,
            ChannelIdentifierWithComponent[] channels, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            // Evaluations from an earlier run are dropped before any new one is stored.
            m_preparationEvaluationBuffer.Clear();

            // For the time-point and plane ranges the evaluation is deferred to PrepareFrame.
            if (PreparationRange != PreparationRange.ImageSet)
                return base.Prepare(storage, extent, channels, processingFlags, monitor);

            var promiseResult = Evaluate(storage, extent, channels, processingFlags, out var preparation, monitor);

            // The evaluation is stored even when the result is not OK.
            m_preparationEvaluationBuffer.SetPreparation(preparation);

            return promiseResult;
        }

        public override OperationResult PrepareFrame(VoxelStorage storage, Extent extent, ChannelIdentifierWithComponent[] channels,
            int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            // The single-frame flag, plus the single-plane flag in plane mode, is added to the
            // caller's flags before evaluating.
            switch (PreparationRange)
            {
                case PreparationRange.TimePoint:
                    return PrepareForFrame(storage, extent, channels, frame, processingFlags | ProcessingFlags.SingleFrame, monitor);
                case PreparationRange.Plane:
                    return PrepareForPlane(storage, extent, channels, frame, processingFlags | ProcessingFlags.SinglePlane | ProcessingFlags.SingleFrame, monitor);
                case PreparationRange.ImageSet:
                default:
                    return base.PrepareFrame(storage, extent, channels, frame, processingFlags, monitor);
            }
        }

        OperationResult PrepareForFrame(VoxelStorage storage, Extent extent, ChannelIdentifierWithComponent[] channels,
            int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            // The extent is narrowed to this frame, so the evaluation covers one time point.
            var subRegion = RegionUtils.GetSubset(extent, frame);

            var promiseResult = Evaluate(storage, subRegion, channels, processingFlags, out var preparation, monitor);

            m_preparationEvaluationBuffer.SetPreparation(preparation);

            return promiseResult;
        }

        OperationResult PrepareForPlane(VoxelStorage storage, Extent extent, ChannelIdentifierWithComponent[] channels,
            int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            // One progress unit per plane. For example, planes 2 to 4 give three units and three
            // evaluations, stored under keys 2, 3 and 4.
            monitor.BeginTask(extent.CroppedBounds.SizeZ);

            var promiseResult = OperationResult.Ok();

            for (int z = extent.CroppedBounds.Z1; z <= extent.CroppedBounds.Z2; ++z)
            {
                var subRegion = RegionUtils.GetSubset(extent, frame, z);

                // Results are combined with +, and each plane's evaluation is stored under its z
                // before the check, so a failing plane still leaves an entry.
                promiseResult += Evaluate(storage, subRegion, channels, processingFlags, out var preparation, new SubProgressMonitor(monitor, 1));

                m_preparationEvaluationBuffer.SetPreparation(z, preparation);

                if (!promiseResult.IsOk)
                {
                    return promiseResult;
                }
            }

            return promiseResult + monitor.Result();
        }

        public override void Finish(ChannelIdentifierWithComponent[] channels)
        {
            m_preparationEvaluationBuffer.Clear();
        }

        #region processing settings

        protected abstract IProcessingSettings GetProcessingSettings(PreparationEvaluation evaluation, PixelSize pixelSize, PixelType pixelType);

        protected override IProcessingSettings GetProcessingSettings(PixelSize pixelSize, PixelType pixelType)
        {
            // Settings that are not per block come from the single evaluation stored for the image
            // set or time point.
            return GetProcessingSettings(m_preparationEvaluationBuffer.GetPreparation(), pixelSize, pixelType);
        }

        protected override IProcessingSettings GetBlockProcessingSettings(ProcessingBlock block)
        {
            // In plane mode the evaluation is looked up by the block's first plane, Z1.
            var prep = (PreparationRange == PreparationRange.Plane) ? m_preparationEvaluationBuffer.GetPreparation(block.Bounds.Z1) : m_preparationEvaluationBuffer.GetPreparation();

            return GetProcessingSettings(prep, block.Bounds.PixelSize(), block.Type);
        }
        #endregion processing settings
    }
}
