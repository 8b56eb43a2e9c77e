/*
 * Applies one morphological change chosen in Settings (inclusion filling, dilation, erosion,
 * opening or closing) to every input mask in parallel. Process binds the chosen operation and its
 * parameters into a single per-mask function and hands it to TransformParallel, which keeps each
 * mask's tag and reports progress.
 */
using System;
using System.Collections.Generic;
using calnera.analysis.core;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.modifiers
{
   public class AdvancedObjectModificationModifier : ObjectModifier
   {
      public AdvancedObjectModificationSettings Settings { get; init; } = null;

      /// <summary>
      /// Reports the shared fixed cost RegionMaskWorkingComplexity whatever the extent or step.
      /// </summary>
      public override double RequiredWorkAmount(Extent extent, int step = 0)
      {
         return RegionMaskWorkingComplexity;
      }

      public override OperationResult Process(SegmentationInput request, Extent workingExtent, int frame, IList<RegionMask3D> input, out IList<RegionMask3D> output, IProgressMonitor monitor)
      {
         Func<RegionMask3D, RegionMask3D> step;

         switch (Settings.Modification)
         {
            case AdvancedObjectModification.FillInclusions:
               step = (mask) => RegionMaskOperations3D.FillInclusions(mask, Settings.MinimumInclusionSize, Settings.MaximumInclusionSize, Settings.PerformPlaneWise, monitor.Token);
               break;
            case AdvancedObjectModification.Dilation:
               // With PerformPlaneWise set, the Z step count is passed as 0, so steps run only
               // along X and Y; FillInclusions receives the flag directly instead.
               step = (mask) => RegionMaskOperations3D.Dilation(mask, Settings.StepsX, Settings.StepsY, Settings.PerformPlaneWise ? 0 : Settings.StepsZ, Settings.Shape, monitor.Token);
               break;
            case AdvancedObjectModification.Erosion:
               step = (mask) => RegionMaskOperations3D.Erosion(mask, Settings.StepsX, Settings.StepsY, Settings.PerformPlaneWise ? 0 : Settings.StepsZ, Settings.Shape, monitor.Token);
               break;
            case AdvancedObjectModification.Opening:
               step = (mask) => RegionMaskOperations3D.Opening(mask, Settings.StepsX, Settings.StepsY, Settings.PerformPlaneWise ? 0 : Settings.StepsZ, Settings.Shape, monitor.Token);
               break;
            case AdvancedObjectModification.Closing:
               step = (mask) => RegionMaskOperations3D.Closing(mask, Settings.StepsX, Settings.StepsY, Settings.PerformPlaneWise ? 0 : Settings.StepsZ, Settings.Shape, monitor.Token);
               break;
            // Any other enum value fails at once, before any mask is touched.
            default:
               throw new NotImplementedException($"Unknown modification: {Settings.Modification}");
         }

         output = TransformParallel(input, step, "Performing modification", CurrentParallelOptions(monitor.Token), monitor);

         // The outcome is read from the monitor that TransformParallel worked on, not built here.
         return monitor.Result();
      }
   }
}
