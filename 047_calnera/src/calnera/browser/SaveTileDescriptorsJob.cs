/*
 * Writes one tile's sorted position and rotation as a JSON TileDescriptor metadata entry on the
 * tile's input source, and records each written entry id for the caller. The JSON body carries the
 * frame and plane of the tile's item group, while the entry's region points at the source scope,
 * frame and plane. With m_updateExisting, an existing entry for the same source plane is
 * overwritten instead of adding another one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using calnera.browser.gallery;
using calnera.browser.jobs;
using imagecore.metadata;
using Microsoft.Extensions.Logging;

namespace calnera.browser
{
  class SaveTileDescriptorsJob : DocumentJob
  {
    /// <summary>
    /// Returns false when the item has no input source or the write fails. The cast throws
    /// InvalidCastException for an item whose group is not a TileItemGroup.
    /// </summary>
    protected bool savePositionToMetadata(GalleryItemReference item)
    {
      var itemGroup = (TileItemGroup)item.ItemGroup;
      TileSourceDescriptor source = itemGroup.sourceForTile(item, TileSourceDescriptorPurpose.InputSource);
      if (null == source)
        return false;

      uint plane = source.Plane;
      uint frame = source.Frame;
      Point position = this.m_sortHandler.getTilePosition(item);
      int rotation = this.m_sortHandler.getTileRotation(item);

      var descriptor = new TileTargetDescriptor(position, rotation);
      descriptor.Frame = itemGroup.Frame;
      descriptor.Plane = itemGroup.Plane;
      String jsonText = MetadataJsonUtil.serialize(descriptor);

      var entry = (MetadataEntry)null;
      if (this.m_updateExisting)
      {
        // Looks up the first TileDescriptor entry for the same source scope, frame and plane; if
        // none is found, entry stays null and a new one is made.
        MetadataQuery query = new MetadataQuery();
        query.Name = "TileDescriptor";
        query.ScopeId = source.Scope.Id;
        query.Parts = MetadataEntryParts.NONE;
        query.MakePlaneSpecific((int) frame, (int) plane);

        using (var metadataStore = this.m_sortHandler.getDocument().CreateMetadataStore())
        {
          entry = metadataStore.QueryFirst(query);
        }
      }
        
      if (null == entry)
        entry = new MetadataEntry();

      // Every field is set again, so an updated entry is fully rewritten, tags included.
      entry.Name = "TileDescriptor";
      entry.StringValue = jsonText;

      entry.Region = new MetadataRegion();
      entry.Region.ScopeId = source.Scope.Id;
      entry.Region.SetPlanes((int)plane, (int)plane);
      entry.Region.SetTimepoints((int)frame, (int)frame);

      entry.Tags = new String[] { "TileSorter", "TileDescriptor" };

      bool success = false;

      try
      {
        using (var metadataStore = this.m_sortHandler.getDocument().CreateMetadataStore())
        {
          // INVALID_ID tells a new entry apart from one found by the query.
          if (MetadataEntry.INVALID_ID == entry.Id)
            metadataStore.AddMetadata(entry);
          else
            metadataStore.UpdateMetadata(entry);

          // Only an entry that holds a valid id afterwards is recorded and counts as success.
          if (MetadataEntry.INVALID_ID != entry.Id)
          {
            this.m_modifiedMetadataIdList.Add(entry.Id);
            success = true;
          }
        }
      }
      catch (Exception e)
      {
        // Any exception is logged and reported only through the false result, never rethrown.
        String errorMessage = "Unable to save the tile descriptor to the meta data.";
        Microsoft.Extensions.Logging.Log4NetCompatibility.Error(typeof(SaveTileDescriptorsJob), errorMessage, e);
      }

      return success;
    }

    /// <summary>
    /// The same list instance the job appends to, which SaveTileDescriptorsCommand keeps for undo.
    /// </summary>
    public List<long> ModifiedMetadataIdList
    {
      get { return this.m_modifiedMetadataIdList; }
    }

    private TileSortHandler m_sortHandler;
    private bool m_updateExisting;
    private List<long> m_modifiedMetadataIdList;
  }
}
