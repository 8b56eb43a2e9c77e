using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.modifiers
{
   /// <summary>
   /// Splits each input mask into its connected components, so one input can yield many output
   /// masks.
   /// </summary>
   public class ConnectedComponentModifier : ObjectModifier
   {
      public bool UseFullConnectivityInXY { get; init; } = true;

      public bool UseFullConnectivityInZ { get; init; } = true;
      /// <summary>
      /// If true only connections of the XY plane are used, otherwise connections in Z direction are also used
      /// </summary>
      public bool PerformIn2D { get; init; }

      public override double RequiredWorkAmount(Extent extent, int step = 0)
      {
         return RegionMaskWorkingComplexity;
      }

      public override OperationResult Process(SegmentationInput request, Extent workingExtent, int frame, IList<RegionMask3D> input, out IList<RegionMask3D> output, IProgressMonitor monitor)
      {
         output = new List<RegionMask3D>();
         // we have a fixed amount of work for each step
         monitor.BeginTask("extract connected components", input.Count);
         // now do the actual operation
         foreach (var currentMask in input)
         {
            if(monitor.IsCanceled)
            {
               return OperationResult.Canceled();
            }

            IEnumerable<RegionMask3D> connectedComponents;
            // In 2D mode each plane is split on its own, so a blob that spans several planes
            // becomes one object per plane and UseFullConnectivityInZ is ignored.
            if(PerformIn2D)
            {
               connectedComponents = currentMask.RegionMasks
                                                .SelectMany((kvp) => RegionMaskOperations.ExtractConnectedComponents(kvp.Value, UseFullConnectivityInXY), (kvp, component) => new RegionMask3D(kvp.Key, component));
            }
            else
            {
               connectedComponents = RegionMaskOperations3D.ExtractConnectedComponents(currentMask, UseFullConnectivityInXY, UseFullConnectivityInZ, GetAvailableNumberOfThreads(), monitor.Token);
            }

            foreach (var component in connectedComponents)
            {
               output.Add(component);
            }

            // Progress counts input masks rather than components.
            monitor.Worked(); // work done, inform monitor
         }

         monitor.Done(); // tell monitor that object is completely finished.
         // if we reach this point, we have done the work with success...
         return OperationResult.Ok();
      }
   }
}
