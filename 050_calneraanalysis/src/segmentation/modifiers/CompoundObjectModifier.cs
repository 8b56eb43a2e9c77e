/*
 * Chains object modifiers so that each receives the masks produced by the one before it, and
 * reports their summed work as its own.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.modifiers
{
   public class CompoundObjectModifier : ObjectModifier
   {
      public ObjectModifier[] Modifiers { get; init; }
      public static ObjectModifier FromModifiers(IEnumerable<ObjectModifier> modifiers)
      {
         return Compositor.CreateComposite<ObjectModifier>(modifiers, (m) => new CompoundObjectModifier(m));
      }

      /// <summary>
      /// Private, so instances are made only through FromModifiers.
      /// </summary>
      private CompoundObjectModifier(ObjectModifier[] modifiers)
      {
         Modifiers = modifiers;
      }

      public override double RequiredWorkAmount(Extent extent, int step = 0)
      {
         return Modifiers.Sum((filter) => filter.RequiredWorkAmount(extent, step));
      }

      public override OperationResult Process(SegmentationInput request, Extent workingExtent, int frame, IList<RegionMask3D> input, out IList<RegionMask3D> output, IProgressMonitor monitor)
      {
         // The total is the sum over all modifiers, and each gets a SubProgressMonitor sized to
         // its own share; with no modifiers the input comes back unchanged with Ok.
         monitor.BeginTask(RequiredWorkAmount(workingExtent));
         output = input;
         OperationResult result = OperationResult.Ok();
         foreach (var currentFilter in Modifiers)
         {
            if (monitor.IsCanceled)
            {
               return OperationResult.Canceled();
            }
            double localWork = currentFilter.RequiredWorkAmount(workingExtent);
            // Results are combined with +=, and the first result that is not Ok ends the chain
            // with that step's masks left in output.
            result += currentFilter.Process(request, workingExtent, frame, input, out output, new SubProgressMonitor(monitor, localWork));
            if (!result.IsOk)
            {
               return result;
            }
            // This step's output becomes the next modifier's input.
            input = output;
         }

         return result;
      }
   }
}
