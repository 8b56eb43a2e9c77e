/*
 * Writes a container's well plate into its image stack metadata and removes it again. The plate
 * size is one entry found by name. Each well is one entry carrying the well tag, with its region
 * bound to the well's image scope id, so a well is found by tag plus scope id. Both public methods
 * return false without opening a store when the container or its stack pointer is null or metadata
 * changes are not allowed.
 */
using calnera.browser;
using imagecore.metadata;
using System.Linq;


namespace calnera.ImageAbstraction.Sis
{
  public static class SisWellUtils
  {
    /// <summary>
    /// Deletes the plate size entry, if present, and every well-tagged entry. Returns true once the
    /// store is open, even when nothing was found.
    /// </summary>
    public static bool RemoveWellStackMetadata(SisImageContainer sis)
    {
      if (sis == null)
        return false;

      if (sis.ImageStack.IsNull)
        return false;

      if (!sis.IsModificationAllowed(Modifications.Metadata))
        return false;

      using (IMetadataStore store = sis.ImageStack.CreateMetadataStore())
      {
        MetadataQuery wellPlateQuery = new()
        {
          Name = WellDescriptorSerializer.WELL_PLATE_METADATA_TAG,
          Parts = MetadataEntryParts.Basic
        };

        MetadataEntry wellPlateEntry = store.QueryFirst(wellPlateQuery);

        if (wellPlateEntry != null)
        {
          store.RemoveMetadata(wellPlateEntry.Id);
        }

        MetadataQuery wellQuery = new()
        {
          Tag = WellDescriptorSerializer.WELL_METADATA_TAG,
          Parts = MetadataEntryParts.Basic
        };

        foreach (MetadataEntry wellEntry in store.Query(wellQuery))
        {
          store.RemoveMetadata(wellEntry.Id);
        }

        return true;
      }
    }

    /// <summary>
    /// Order matters: wells stored before but absent from the new plate are removed first, then
    /// each current well is added or updated, then the size entry is written. A null plate or an
    /// empty size returns false before anything is touched.
    /// </summary>
    public static bool StoreWellPlateMetadata(SisImageContainer sis, IWellPlateDescriptor wellPlate)
    {
      if (wellPlate == null)
        return false;

      if (wellPlate.Size.IsEmpty)
        return false;

      if (sis == null)
        return false;

      if (sis.ImageStack.IsNull)
        return false;

      if (!sis.IsModificationAllowed(Modifications.Metadata))
        return false;

      using IMetadataStore store = sis.ImageStack.CreateMetadataStore();

      // make sure that previously stored wells that are no longer present get removed:
      IWellPlateDescriptor oldWells = sis.LoadWellPlate();
      // With no plate stored yet, an empty descriptor makes the removal pass do nothing.
      if (oldWells == null)
        oldWells = new WritableWellPlateDescriptor();

      // Membership uses the new plate's Wells.Contains, so the result depends on how
      // WellDescriptor equality is defined.
      foreach (WellDescriptor w in oldWells.Wells.Where((w) => !wellPlate.Wells.Contains(w)))
      {
        RemoveWellMetadata(store, w);
      }

      foreach (WellDescriptor well in wellPlate.Wells)
      {
        StoreWellMetadata(store, well);
      }

      StoreWellSizeMetadata(store, wellPlate.Size);

      return true;
    }

    /// <summary>
    /// Keeps a single size entry: updates it in place, adds it when missing, or deletes it for an
    /// empty size.
    /// </summary>
    private static void StoreWellSizeMetadata(IMetadataStore store, WellSize wellSize)
    {
      if (store == null)
        return;

      MetadataQuery query = new()
      {
        Name = WellDescriptorSerializer.WELL_PLATE_METADATA_TAG,
        Parts = MetadataEntryParts.Value // only load value
      };

      MetadataEntry entry = store.QueryFirst(query);
      if (entry == null)
      {
        entry = new();

        entry.Name = WellDescriptorSerializer.WELL_PLATE_METADATA_TAG;
        entry.StringValue = wellSize.ToString();
        store.AddMetadata(entry);
      }
      else
      {
        if (wellSize.IsEmpty)
        {
          store.RemoveMetadata(entry.Id);
        }
        else
        {
          entry.StringValue = wellSize.ToString();
          store.UpdateMetadata(entry);
        }
      }
    }

    static bool StoreWellMetadata(IMetadataStore store, WellDescriptor well)
    {
      // A well with an undefined position is removed instead of stored.
      if (well.Position.IsUndefined())
      {
        return RemoveWellMetadata(store, well);
      }

      MetadataQuery query = new()
      {
        Tag = WellDescriptorSerializer.WELL_METADATA_TAG,
        ScopeId = well.ImageId,
        Parts = MetadataEntryParts.Value | MetadataEntryParts.Basic | MetadataEntryParts.Region
      };

      // The first entry with the well tag on the well's scope id gets fresh JSON and label. If
      // there is none, a new tagged entry bound to that scope is added.
      MetadataEntry entry = store.QueryFirst(query);
      if (entry == null)
      {
        entry = new();

        entry.Tags = new string[1] { WellDescriptorSerializer.WELL_METADATA_TAG };
        entry.StringValue = WellDescriptorSerializer.SerializeWellDescriptor(well);
        entry.Name = well.Label;
        entry.Region = new();
        entry.Region.ScopeId = well.ImageId;

        store.AddMetadata(entry);
      }
      else
      {
        entry.StringValue = WellDescriptorSerializer.SerializeWellDescriptor(well);
        entry.Name = well.Label;
        store.UpdateMetadata(entry);
      }

      return true;
    }

    static bool RemoveWellMetadata(IMetadataStore store, WellDescriptor well)
    {
      // Without an image id no entry can be matched, so the method returns false. Otherwise it
      // removes only the first matching entry and returns true even when none exists.
      if (well.ImageId == null)
        return false;

      MetadataQuery query = new MetadataQuery();
      query.Tag = WellDescriptorSerializer.WELL_METADATA_TAG;
      query.ScopeId = well.ImageId;
      query.Parts = MetadataEntryParts.Basic;

      MetadataEntry entry = store.QueryFirst(query);
      if (entry != null)
      {
        store.RemoveMetadata(entry.Id);
      }

      return true;
    }
  }
}
