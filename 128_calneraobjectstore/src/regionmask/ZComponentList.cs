/*
 * Groups any number of items per z level in lists, tracking the lowest and highest z ever added.
 * The range only widens, and while nothing has been added Z1 stays at int.MaxValue and Z2 at
 * int.MinValue.
 */
namespace calnera.objectstore.regionmask
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class ZComponentList<Type>
	{
		public void Add(Type mask, int z)
		{
			if (!m_dictionary.TryGetValue(z, out var masks))
			{
				masks = new List<Type>();
				m_dictionary[z] = masks;
			}
			masks.Add(mask);
			m_z1 = Math.Min(m_z1, z);
			m_z2 = Math.Max(m_z2, z);
		}

		public void AddRange(IEnumerable<Type> masks, int z)
		{
			if (!m_dictionary.TryGetValue(z, out var currentMasks))
			{
				currentMasks = new List<Type>();
				m_dictionary[z] = currentMasks;
			}
			currentMasks.AddRange(masks);
			m_z1 = Math.Min(m_z1, z);
			m_z2 = Math.Max(m_z2, z);
		}

		public List<Type> GetRegionMasks(int z)
		{
			if (m_dictionary.TryGetValue(z, out var result))
			{
				return result;
			}
			// An absent z yields a fresh empty list that is not stored, so adding to it does not
			// change this collection.
			return new List<Type>();
		}

		public IEnumerable<KeyValuePair<int, List<Type>>> RegionMasks => m_dictionary;
		public int Count => m_dictionary.Count;
		public bool IsEmpty => m_dictionary.Count == 0;
		public int Z1 => m_z1;
		public int Z2 => m_z2;

		private int m_z1 = int.MaxValue;
		private int m_z2 = int.MinValue;
		private Dictionary<int, List<Type>> m_dictionary = new Dictionary<int, List<Type>>();
	}
}
