using System.Collections.Generic;
using calnera.analysis.core;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.modifiers
{
   /// <summary>
   /// Crops every mask to Region, and masks that lie entirely outside it are dropped, so the output
   /// can be shorter than the input.
   /// </summary>
   public class CropToRegionModifier : ObjectModifier
   {
      public GeometryBounds Region { get; init; }

      public override double RequiredWorkAmount(Extent extent, int step = 0)
      {
         return RegionMaskWorkingComplexity;
      }

      public override OperationResult Process(SegmentationInput request, Extent workingExtent, int frame, IList<RegionMask3D> input, out IList<RegionMask3D> output, IProgressMonitor monitor)
      {
         output = new List<RegionMask3D>();
         // we have a fixed amount of work for each step
         monitor.BeginTask("crop objects", input.Count);
         // now do the actual operation
         foreach (var currentMask in input)
         {
            if(monitor.IsCanceled)
            {
               return OperationResult.Canceled();
            }

            // Tags are not copied here, so a cropped mask keeps only whatever tag Crop itself
            // gives it.
            var croppedMask = RegionMaskOperations3D.Crop(currentMask, Region);

            if(!croppedMask.IsEmpty)
            {
               output.Add(croppedMask);
            }

            monitor.Worked(); // work done, inform monitor
         }

         monitor.Done(); // tell monitor that object is completely finished.
         // if we reach this point, we have done the work with success...
         return OperationResult.Ok();
      }
   }
}
