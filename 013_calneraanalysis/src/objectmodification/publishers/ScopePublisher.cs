/*
 * Hands modified objects to a shared blocking collection, stamping each one with this publisher's
 * scope id, its tags and, optionally, a fixed color. Output whose mask corner and voxel count
 * match a registered original is dropped, so only new or changed objects reach the collection.
 * Initialize must run before Publish for the tags to be applied. Finish and Dispose only clear the
 * collection reference, so Publish must not follow them.
 */
using calnera.objectstore;
using calnera.objectstore.regionmask;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace calnera.analysis.objectmodification.publishers
{
	public class ScopePublisher : ObjectPublisher, IDisposable
	{
		/// <summary>
		/// Treats two tags as equal when their names match, whatever their scope. UnionWith keeps
		/// elements already in the set, so a configured tag carrying this scope wins over a
		/// same-named tag from the segment.
		/// </summary>
		private class TagByNameComparer : IEqualityComparer<ObjectTag>
		{
			public bool Equals(ObjectTag x, ObjectTag y)
			{
				if (x == y)
				{
					return true;
				}
				if (x == null || y == null)
				{
					return false;
				}
				return x.Name == y.Name;
			}

			public int GetHashCode(ObjectTag obj)
			{
				return obj?.Name?.GetHashCode() ?? 0;
			}
		}

		private BlockingCollection<StorageObject> m_storage;

		private CancellationToken m_token;

		private HashSet<ObjectTag> m_tags;

		private long m_numberOfSplits;

		private ScopeID m_scopeId;

		private OriginalObjectIdentificationStorage m_originalObjectStorage = new OriginalObjectIdentificationStorage();

		public string[] Tags { get; init; }

		public int Color { get; internal set; }

		public bool KeepOriginalColor { get; internal set; }

		public ScopePublisher(BlockingCollection<StorageObject> storage, CancellationToken token, ScopeID scopeId)
		{
			m_storage = storage;
			m_token = token;
			m_scopeId = scopeId;
		}

		public void Dispose()
		{
			Finish();
		}

		public void Finish()
		{
			m_storage = null;
		}

		public void Initialize()
		{
			IEnumerable<ObjectTag> collection = Tags.Select((string x) => new ObjectTag
			{
				Name = x,
				ScopeID = m_scopeId
			});
			m_tags = new HashSet<ObjectTag>(collection, new TagByNameComparer());
		}

		public void Publish(StorageObject segment, RegionMask3D mask, bool OnlyModifiedObjects, CancellationToken cancellation)
		{
			long originalId;
			if (mask != null && m_originalObjectStorage.TryGetValue(mask.X1, mask.Y1, mask.Z1, mask.GetVoxelCount(), out originalId))
			{
				return;
			}
			if (!KeepOriginalColor)
			{
				segment.Color = Color;
			}
			if (m_tags != null && m_tags.Count > 0)
			{
				// Builds a fresh copy with the same comparer for each object, so published objects
				// never share one tag set.
				HashSet<ObjectTag> hashSet = new HashSet<ObjectTag>(m_tags, m_tags.Comparer);
				if (segment.Tags != null)
				{
					hashSet.UnionWith(segment.Tags);
				}
				segment.Tags = hashSet;
			}
			segment.ScopeID = m_scopeId;
			// A cancelled add is swallowed, and the object is still counted as a split.
			try
			{
				m_storage.Add(segment, m_token);
			}
			catch (OperationCanceledException)
			{
			}
			m_numberOfSplits++;
		}

		public void RegisterOriginalObject(StorageObject segment, RegionMask3D mask)
		{
			m_originalObjectStorage.Register(mask.X1, mask.Y1, mask.Z1, mask.GetVoxelCount(), segment.Id);
		}

		public long GetNumberOfSplits()
		{
			return m_numberOfSplits;
		}
	}
}
