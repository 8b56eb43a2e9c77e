/*
 * Base object modifier that by default passes masks through unchanged at zero work, and gives
 * subclasses TransformParallel to map each mask to a new one concurrently.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.segmentation.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.modifiers
{
   public class ObjectModifier : BaseProcessingStep
   {
      public override double RequiredWorkAmount(Extent extent, int step = 0)
      {
         return 0;
      }

      public virtual OperationResult Process(SegmentationInput request, Extent workingExtent, int frame, IList<RegionMask3D> input, out IList<RegionMask3D> output, IProgressMonitor monitor)
      {
         // Pass-through: output is the same list instance as input.
         output = input;
         monitor.Done();
         return OperationResult.Ok();
      }

      protected static RegionMask3D[] TransformParallel(IList<RegionMask3D> input, Func<RegionMask3D, RegionMask3D> transformItem, string taskName, ParallelOptions options, IProgressMonitor monitor)
      {
         try
         {
            // Results are written by index into a preallocated array, so order matches input
            // without locking.
            var output = new RegionMask3D[input.Count];

            var parallelMonitor = new ParallelProgressMonitor(monitor);
            parallelMonitor.BeginTask(taskName, input.Count);
            Parallel.For(0, input.Count, options,
               (index, loopstate) =>
               {
                  output[index] = transformItem(input[index]);
                  output[index].Tag = input[index].Tag; // keep tag

                  if(monitor.IsCanceled)
                  {
                     // Items not yet started are left null in the returned array.
                     loopstate.Stop(); // if we are canceled we want to stop immediately
                  }

                  parallelMonitor.Worked();
               });

            monitor.Done();

            return output;
         }
         catch(OperationCanceledException)
         {
            // A cancelled token in options makes Parallel.For throw OperationCanceledException,
            // which is turned into an empty result.
            return Array.Empty<RegionMask3D>();
         }
      }
   }
}
