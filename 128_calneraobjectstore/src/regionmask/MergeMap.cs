/*
 * Tracks groups of 3D masks being fused together, much like union-find: each mask maps to the set
 * of masks in its group, and each set maps to one combined mask. Merge adds a plane mask at a
 * given z to the first listed group and absorbs every other listed group into it. MergedComponents
 * then reads out one combined mask per remaining group.
 */
namespace calnera.objectstore.regionmask
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	internal class MergeMap
	{
		public List<RegionMask3D> MergedComponents => m_mergedMap.Values.ToList();

		private Dictionary<RegionMask3D, HashSet<RegionMask3D>> m_mergeMap = new Dictionary<RegionMask3D, HashSet<RegionMask3D>>();
		/// <summary>
		/// Keyed by set reference, because HashSet does not override equality; a set stays findable
		/// after UnionWith grows it.
		/// </summary>
		private Dictionary<HashSet<RegionMask3D>, RegionMask3D> m_mergedMap = new Dictionary<HashSet<RegionMask3D>, RegionMask3D>();

		public MergeMap(IEnumerable<RegionMask3D> masks)
		{
			foreach (var mask in masks)
			{
				var set = new HashSet<RegionMask3D> { mask };
				m_mergeMap[mask] = set;
				m_mergedMap[set] = mask;
			}
		}

		public void Merge(RegionMask planeMask, RegionMask3D[] masks, int z)
		{
			if (masks.Length == 0)
			{
				var newMask = new RegionMask3D();
				RegionMaskOperations3D.Union(newMask, planeMask, z);
				var newSet = new HashSet<RegionMask3D>();
				newSet.Add(newMask);
				m_mergedMap[newSet] = newMask;
				return;
			}
			// The plane goes into the first mask's group, and every later listed group not already
			// in it is folded in. Each member of a folded group is repointed to the surviving set.
			var firstSet = m_mergeMap[masks[0]];
			var firstMask = m_mergedMap[firstSet];
			RegionMaskOperations3D.Union(firstMask, planeMask, z);
			foreach (var mask in masks.Skip(1))
			{
				if (!firstSet.Contains(mask))
				{
					var nextSet = m_mergeMap[mask];
					firstSet.UnionWith(nextSet);
					foreach (var svm in nextSet)
					{
						m_mergeMap[svm] = firstSet;
					}
					var nextMask = m_mergedMap[nextSet];
					firstMask = RegionMaskOperations3D.Union(firstMask, nextMask);
					m_mergedMap.Remove(nextSet);
				}
			}
			m_mergedMap[firstSet] = firstMask;
		}
	}
}
