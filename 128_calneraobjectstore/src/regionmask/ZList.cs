/*
 * Keeps at most one item per z level, with subclasses defining emptiness and how bounds are grown
 * or recomputed from scratch.
 */
namespace calnera.objectstore.regionmask
{
	using System;
	using System.Collections.Generic;

	public abstract class ZList<Type>
	{
		public abstract Type EmptyObject();
		public abstract bool IsObjectEmpty(Type mask);
		protected abstract void UpdateBounds(Type mask);
		protected abstract void RevalidateBounds();

		public int SizeZ { get { return Z2 - Z1 + 1; } }
		public bool Contains(int z) { return m_dictionary.ContainsKey(z); }

		public void Clear()
		{
			m_dictionary.Clear();
			RevalidateBounds();
		}

		/// <summary>
		/// Setting an empty item deletes that plane. Replacing an existing plane triggers a full
		/// recompute, because the old item may have set a bound. enlargingOnly skips that
		/// recompute, so it should be true only when the new item covers the old one.
		/// </summary>
		public void Set(Type mask, int z, bool enlargingOnly = false)
		{
			if (IsObjectEmpty(mask))
			{
				if (m_dictionary.Remove(z))
				{
					RevalidateBounds();
				}
			}
			else
			{
				var recalcBounds = enlargingOnly == false && m_dictionary.ContainsKey(z);
				m_dictionary[z] = mask;
				if (recalcBounds)
				{
					RevalidateBounds();
				}
				else
				{
					UpdateBounds(mask);
					Z1 = Math.Min(Z1, z);
					Z2 = Math.Max(Z2, z);
				}
			}
		}

		public Type GetRegionMask(int z)
		{
			if (m_dictionary.TryGetValue(z, out var result))
			{
				return result;
			}
			return EmptyObject();
		}

		public int Z1 = int.MaxValue;
		public int Z2 = int.MinValue;
		private protected Dictionary<int, Type> m_dictionary = new Dictionary<int, Type>();
		public IEnumerable<KeyValuePair<int, Type>> RegionMasks { get { return m_dictionary; } }
		public bool IsEmpty => m_dictionary.Count == 0;
	}
}
