/*
 * Reads a tile's stored target descriptor from document metadata and applies its position and
 * rotation to the gallery item through the sort handler. The metadata version picks the format:
 * above 1 the string entry is JSON-deserialized, otherwise it is parsed as a legacy string.
 * getTileTargetDescriptorFromMetadata yields null when there is no tile source or no matching
 * entry. restorePositionFromTargetDescriptor then returns false for that null without touching the
 * tile.
 */
using calnera.browser.image;
using calnera.browser.gallery;
using calnera.browser.jobs;
using calnera.browser.metadata;
using imagecore.metadata;
using System;
using System.Drawing;

namespace calnera.browser
{
	partial class RestoreTilePositionsJob
		: DocumentJob
	{
		private TileSortHandler m_sortHandler;
		private int m_metadataVersion;

		protected TileTargetDescriptor getTileTargetDescriptorFromMetadata(GalleryItemReference item)
		{
			TileSourceDescriptor source
				= ((TileItemGroup)item.ItemGroup).sourceForTile(item, TileSourceDescriptorPurpose.ForUse);

			if (source == null)
			{
				GC.KeepAlive(this);
				return null;
			}

			uint plane = source.Plane;
			uint frame = source.Frame;

			if (m_metadataVersion > 1)
			{
				// Store or deserialization errors in this branch are only written to debug output,
				// after which the method falls through and returns null.
				try
				{
					using (IMetadataStore store = m_sortHandler.getDocument().CreateMetadataStore())
					{

						MetadataQuery query = new MetadataQuery();
						query.Name = "TileDescriptor";
						query.ScopeId = source.Scope.Id;
						query.Parts = imagecore.metadata.MetadataEntryParts.StringValue;
						// Narrows the query to the tile source's own frame and plane, so only that
						// plane's descriptor is read.
						query.MakePlaneSpecific((int)frame, (int)plane);

						MetadataEntry metadata = null;
						metadata = store.QueryFirst(query);

						if (metadata != null)
						{
							return MetadataJsonUtil.deserialize<TileTargetDescriptor>(metadata.StringValue);
						}
					}
				}
				catch (Exception ex)
				{
					System.Diagnostics.Debug.WriteLine("Error deserializing new TileTargetDescriptor (since v2.9): " + ex.Message);
				}
			}
			else
			{
				// The legacy branch has no try/catch, so a failure in store access or legacy
				// parsing reaches the caller.
				using (IMetadataStore store = m_sortHandler.getDocument().CreateMetadataStore())
				{
					MetadataQuery query = new MetadataQuery();
					query.Name = "TileDescriptor";
					query.ScopeId = source.Scope.Id;
					query.Parts = imagecore.metadata.MetadataEntryParts.StringValue;
					query.MakePlaneSpecific((int)frame, (int)plane);

					MetadataEntry metadata = null;
					metadata = store.QueryFirst(query);

					if (metadata != null)
					{
						return parseTargetDescriptorFromLegacyMetadataString(metadata.StringValue);
					}
				}
			}

			GC.KeepAlive(this);
			return null;
		}

		protected bool restorePositionFromTargetDescriptor(GalleryItemReference item, TileTargetDescriptor td)
		{
			if (item == null || td == null)
			{
				GC.KeepAlive(this);
				return false;
			}

			Point p = new Point(td.NativePosX, td.NativePosY);
			m_sortHandler.setTilePosition(item, p);

			// A rotation of zero leaves the tile's current rotation as it is instead of setting
			// it.
			if (td.Rotation != 0)
			{
				m_sortHandler.setTileRotation(item, td.Rotation);
			}

			GC.KeepAlive(this);
			return true;
		}
	}
}
