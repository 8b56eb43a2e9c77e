/*
 * Disposable storage contract for metadata entries. It can add an entry, load selected parts,
 * fetch by id, and query with a limit that defaults to -1. It can also remove one id or many, and
 * update an entry.
 */
using System;
using System.Collections.Generic;

namespace imagecore.metadata
{
	public interface IMetadataStore : IDisposable
	{
		void AddMetadata(MetadataEntry entry);

		void LoadParts(MetadataEntry entry, MetadataEntryParts parts);

		MetadataEntry GetMetadataById(long id, MetadataEntryParts parts);

		MetadataEntry[] Query(MetadataQuery query, int limit = -1);

		bool RemoveMetadata(long entryId);

		void RemoveMetadata(IEnumerable<long> entryIds);

		void UpdateMetadata(MetadataEntry entry);
	}
}
