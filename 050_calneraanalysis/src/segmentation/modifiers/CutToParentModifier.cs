/*
 * Restricts every input mask to the area covered by parent objects of the same frame, by
 * intersecting it with the union of all parent region masks. The parent union is loaded from the
 * connected port's object storage and cached per frame in m_cachedParentMask, so repeated calls
 * for one frame load it once. When no parent mask is available, or it is empty, the result is an
 * empty list rather than the unchanged input.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using calnera.analysis.core;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.modifiers
{
   public class CutToParentModifier : ObjectModifier
   {
      public InputPort Parents { get; init; }

      /// <summary>
      /// Last loaded frame number with its parent union; it is replaced as a whole tuple and read
      /// into a local first, so frame and mask stay paired.
      /// </summary>
      private Tuple<int, RegionMask3D> m_cachedParentMask;

      public override double RequiredWorkAmount(Extent extent, int step = 0)
      {
         return RegionMaskWorkingComplexity;
      }

      public override OperationResult Process(SegmentationInput request, Extent workingExtent, int frame, IList<RegionMask3D> input, out IList<RegionMask3D> output, IProgressMonitor monitor)
      {
         output = new List<RegionMask3D>(); // empty by default

         var parents = GetParentRegionMask3D(frame, monitor.Token);
         if(monitor.IsCanceled)
         {
            return OperationResult.Canceled();
         }

         // No parents means nothing survives the cut, so output stays empty and the call still
         // succeeds.
         if(parents == null || parents.IsEmpty)
         {
            monitor.Done();
            return OperationResult.Ok();
         }

         output = TransformParallel(input, (mask) => RegionMaskOperations3D.Intersection(mask, parents), "Cut to parents", CurrentParallelOptions(monitor.Token), monitor);

         return monitor.Result();
      }

      private RegionMask3D GetParentRegionMask3D(int frame, CancellationToken cancellation)
      {
         var cache = m_cachedParentMask;
         if(cache?.Item1 == frame)
         {
            return cache.Item2;
         }

         var parentMask = GetParentRegionMask3DCore(frame, cancellation);
         // Cancelled or unavailable results are not cached, so a later call for the same frame
         // tries again.
         if(cancellation.IsCancellationRequested || parentMask == null)
         {
            return null;
         }

         m_cachedParentMask = Tuple.Create(frame, parentMask);

         return parentMask;
      }

      private RegionMask3D GetParentRegionMask3DCore(int frame, CancellationToken cancellation)
      {
         if(Parents == null || !Parents.IsConnected)
         {
            return null;
         }

         if(!(Parents.Storage is ObjectStorage os))
         {
            return null; // we expect segmentation results in an object storage
         }

         RegionMask3D parentMask = new RegionMask3D();

         // Loads only tag properties and absolute bounding boxes of objects carrying the port's
         // tags, within the storage scope and at exactly this frame (T1 = T2 = frame).
         var selection = new Selection();
         selection.SetParts(ObjectParts.TagProperties | ObjectParts.BoundingBoxAbsolute);
         selection.SetTags(Parents.GetObjectTags());
         selection.SetScope(os.ScopeID);
         selection.SetBounds(new SelectionBounds { T1 = frame, T2 = frame });

         using (var objectStore = os.Factory.CreateStore())
         {

            foreach (var objectInfo in objectStore.LoadObjects(selection))
            {
               if(cancellation.IsCancellationRequested)
               {
                  return null;
               }

               var mask = objectInfo.GetRegionMask();
               // Starts from an empty mask, so with no matching objects the result is an empty,
               // non-null mask, which Process treats as no parents.
               parentMask = RegionMaskOperations3D.Union(parentMask, mask);
            }

            return parentMask;
         }
      }
   }
}
