/*
 * Adds a preparation pass that evaluates the image before processing and turns the result into
 * processor settings. PreparationRange sets the scope: ImageSet evaluates the whole channel in
 * PrepareChannel, TimePoint evaluates each frame in PrepareFrame, and Plane evaluates each z plane
 * separately and forces a processor per block. Evaluations are kept in a buffer that is cleared at
 * channel start and in FinishChannel, and GetProcessingSettings reads from it, so preparation must
 * finish before processors are created.
 */
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.processing.settings;

namespace calnera.analysis.imageToImage {

   public abstract class PreparationImageToImageFilter<PreparationEvaluation> : ImageToImageFilter where PreparationEvaluation : ImageEvaluation {

      /// <summary>
      /// Holds the latest channel or frame evaluation, or one evaluation per plane index in Plane
      /// mode.
      /// </summary>
      private PreparationEvaluationBuffer<PreparationEvaluation[]> m_preparationEvaluationBuffer = new();
      private PreparationRange m_preparation = PreparationRange.TimePoint;

      public PreparationRange PreparationRange {
         get => m_preparation;
         set {
            if (m_preparation != value) {
               m_preparation = value;
               // The range changes 3D support and work amounts, so the cached processing
               // properties are dropped.
               CleanProcessingPropertiesBuffer();
            }
         }
      }

      protected PreparationImageToImageFilter(string filterId) : base(filterId) {
      }

      /// <summary>
      /// Seed loading is counted in step 1 only for ImageSet and in step 2 only for the other
      /// ranges; for TimePoint, steps 1 to 4 give 0, SeedLoadingComplexity, 0 and 1.0.
      /// </summary>
      public override double RequiredWorkAmount(Extent extent, int step) {
         switch (step) {
            case 1:
               return PreparationRange == PreparationRange.ImageSet ? SeedLoadingComplexity : 0;
            case 2:
               return PreparationRange != PreparationRange.ImageSet ? SeedLoadingComplexity : 0;
            case 4: return 1.0;
            default: return 0.0;
         }
      }

      /// <summary>
      /// Plane mode evaluates each plane on its own, so 3D processing is turned off.
      /// </summary>
      public override bool CanPerformIn3D => PreparationRange != PreparationRange.Plane;

      /// <summary>
      /// Settings depend on the block's plane in Plane mode, so each block needs its own processor.
      /// </summary>
      protected override bool RequiresBlockWiseInitialization => 
         PreparationRange == PreparationRange.Plane;

      public override OperationResult PrepareChannel(VoxelStorage storage, Extent extent, ChannelIdentifier channel, ProcessingFlags processingFlags, IProgressMonitor monitor) {
         // Cleared first so that an evaluation from the previous channel cannot carry over.
         m_preparationEvaluationBuffer.Clear();
         if (PreparationRange != PreparationRange.ImageSet) {
            return base.PrepareChannel(storage, extent, channel, processingFlags, monitor);
         }
         var result = Evaluate(storage, extent, channel, processingFlags, out PreparationEvaluation[] evaluation, monitor);
         m_preparationEvaluationBuffer.SetPreparation(evaluation);
         return result;
      }

      protected abstract OperationResult Evaluate(VoxelStorage storage, Extent extent, ChannelIdentifier channel, ProcessingFlags processingFlags, out PreparationEvaluation[] evaluation, IProgressMonitor monitor);

      public override OperationResult PrepareFrame(VoxelStorage storage, Extent extent, ChannelIdentifier channel, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor) {
         switch (PreparationRange) {
            case PreparationRange.TimePoint:
               // The SingleFrame flag goes with the one-frame subset that PrepareForFrame
               // evaluates.
               return PrepareForFrame(storage, extent, channel, frame, processingFlags | ProcessingFlags.SingleFrame, monitor);
            case PreparationRange.Plane:
               return PrepareForPlane(storage, extent, channel, frame, processingFlags | ProcessingFlags.SingleFrame | ProcessingFlags.SinglePlane, monitor);
            case PreparationRange.ImageSet:
            default:
               // ImageSet was already evaluated in PrepareChannel, so frames need no work here.
               return base.PrepareFrame(storage, extent, channel, frame, processingFlags, monitor);
         }
      }

      OperationResult PrepareForFrame(VoxelStorage storage, Extent extent, ChannelIdentifier channel, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor) {
         Extent subset = extent.GetSubset(frame);
         var result = Evaluate(storage, subset, channel, processingFlags, out PreparationEvaluation[] evaluation, monitor);
         // Overwrites the buffer on every frame, so the blocks of this frame use this frame's
         // evaluation.
         m_preparationEvaluationBuffer.SetPreparation(evaluation);
         return result;
      }

      OperationResult PrepareForPlane(VoxelStorage storage, Extent extent, ChannelIdentifier channel, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor) {
         // One monitor unit per plane; planes run from Z1 to Z2 inclusive, so Z1=2 and Z2=4
         // evaluates planes 2, 3 and 4.
         monitor.BeginTask(extent.CroppedBounds.SizeZ);
         var result = OperationResult.Ok();
         for (int plane = extent.CroppedBounds.Z1; plane <= extent.CroppedBounds.Z2; plane++) {
            Extent subset = extent.GetSubset(frame, plane);
            // Results add up, and the evaluation is stored under its plane index before the check,
            // which stops the loop at the first plane that fails.
            result += Evaluate(storage, subset, channel, processingFlags, out PreparationEvaluation[] evaluation, new SubProgressMonitor(monitor));
            m_preparationEvaluationBuffer.SetPreparation(plane, evaluation);
            if (!result.IsOk) {
               return result;
            }
         }
         return result + monitor.Result();
      }

      public override void FinishChannel(ChannelIdentifier channel) {
         m_preparationEvaluationBuffer.Clear();
      }

      protected override IProcessingSettings[] GetProcessingSettings(PixelSize pixelSize, PixelType pixelType) {
         // Uses the evaluation stored without a plane index; the null-forgiving operator assumes
         // preparation has stored one.
         return GetProcessingSettings(m_preparationEvaluationBuffer.GetPreparation()!, pixelSize, pixelType);
      }

      protected override IProcessingSettings[] GetBlockProcessingSettings(ProcessingBlock block) {
         // In Plane mode a block gets the evaluation stored for its first z plane, Bounds.Z1.
         var evaluation = PreparationRange == PreparationRange.Plane
            ? m_preparationEvaluationBuffer.GetPreparation(block.Bounds.Z1)
            : m_preparationEvaluationBuffer.GetPreparation();
         return GetProcessingSettings(evaluation!, block.Bounds.PixelSize(), block.Type);
      }

      protected abstract IProcessingSettings[] GetProcessingSettings(PreparationEvaluation[] evaluation, PixelSize pixelSize, PixelType pixelType);

   }

}
