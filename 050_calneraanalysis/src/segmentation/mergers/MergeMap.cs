/*
 * Groups 3D region masks that have been merged, tracking for each original mask the set it belongs
 * to and one combined mask per set. IsMergeValid resolves both masks to their current combined
 * masks and asks a validator. Merge folds the smaller set into the larger and unions their
 * combined masks, so both dictionaries change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.segmentation.mergers.validators;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.mergers
{
   public class MergeMap
   {
      /// <summary>
      /// Maps each mask that has joined a merge to its group; a mask that was never merged is
      /// absent and stands for itself.
      /// </summary>
      private Dictionary<RegionMask3D, HashSet<RegionMask3D>> m_mergeMap = new Dictionary<RegionMask3D, HashSet<RegionMask3D>>();
      /// <summary>
      /// Keyed by set instance, since HashSet compares by reference, so growing a set with
      /// UnionWith keeps its key valid.
      /// </summary>
      private Dictionary<HashSet<RegionMask3D>, RegionMask3D> m_mergedMap = new Dictionary<HashSet<RegionMask3D>, RegionMask3D>();

      // We express an 'is equal' relation between two masks in terms of a
      // disjoint set data structure (also known as a union–find data structure)
      // https://en.wikipedia.org/wiki/Disjoint-set_data_structure.
      public Dictionary<HashSet<RegionMask3D>, RegionMask3D> MergedSets { get { return m_mergedMap; } }

      public IEnumerable<RegionMask3D> Merges { get { return m_mergedMap.Values; } }

      public bool IsMergeValid(RegionMask3D mask1, RegionMask3D mask2, MergingValidator validator)
      {
         RegionMask3D merged1;
         if(!m_mergeMap.TryGetValue(mask1, out HashSet<RegionMask3D> set1))
         {
            merged1 = mask1;
         }
         else
         {
            merged1 = m_mergedMap[set1];
         }

         RegionMask3D merged2;
         if(!m_mergeMap.TryGetValue(mask2, out HashSet<RegionMask3D> set2))
         {
            merged2 = mask2;
         }
         else
         {
            merged2 = m_mergedMap[set2];
         }

         // Both masks already resolve to the same combined mask, so the merge is refused without
         // asking the validator.
         if(merged1 == merged2)
         {
            return false;
         }

         return validator.MergeAllowed(merged1, merged2);
      }

      public void Merge(RegionMask3D mask1, RegionMask3D mask2, Func<RegionMask3D, RegionMask3D, object> aggregateFunc,
                        GeometryBounds croppingRegion1 = null, GeometryBounds croppingRegion2 = null)
      {
         HashSet<RegionMask3D> set1;
         RegionMask3D cropped1;
         if(!m_mergeMap.TryGetValue(mask1, out set1))
         {
            set1 = new HashSet<RegionMask3D>();
            set1.Add(mask1);
            // Cropping applies only when a mask first joins; a mask already in a group reuses the
            // group's combined mask and ignores its cropping region.
            cropped1 = croppingRegion1 != null ? RegionMaskOperations3D.Crop(mask1, croppingRegion1) : mask1;
            cropped1.Tag = mask1.Tag;
            m_mergeMap[mask1] = set1;
         }
         else
         {
            cropped1 = m_mergedMap[set1];
         }

         HashSet<RegionMask3D> set2;
         RegionMask3D cropped2;
         if(!m_mergeMap.TryGetValue(mask2, out set2))
         {
            set2 = new HashSet<RegionMask3D>();
            set2.Add(mask2);
            cropped2 = croppingRegion2 != null ? RegionMaskOperations3D.Crop(mask2, croppingRegion2) : mask2;
            cropped2.Tag = mask2.Tag;
            m_mergeMap[mask2] = set2;
         }
         else
         {
            cropped2 = m_mergedMap[set2];
         }

         if(set1 == set2)
         {
            return;
         }

         HashSet<RegionMask3D> smallerSet;
         HashSet<RegionMask3D> biggerSet;
         // Union by size, so only members of the smaller set are remapped, and on a tie set1 is
         // kept. Example: merging new C with A from {A,B} folds {C} into {A,B}, remaps C and
         // stores union(AB, C) under {A,B,C}.
         if(set1.Count < set2.Count)
         {
            smallerSet = set1;
            biggerSet = set2;
         }
         else
         {
            smallerSet = set2;
            biggerSet = set1;
         }

         biggerSet.UnionWith(smallerSet);

         foreach(var maskInSmaller in smallerSet)
         {
            m_mergeMap[maskInSmaller] = biggerSet;
         }

         m_mergedMap[biggerSet] = RegionMaskOperations3D.Union(cropped1, cropped2);
         m_mergedMap[biggerSet].Tag = aggregateFunc(cropped1, cropped2);

         // The smaller set no longer owns a combined mask; a fresh singleton never had an entry to
         // remove.
         m_mergedMap.Remove(smallerSet);
      }
   }
}
