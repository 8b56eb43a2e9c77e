/*
 * Presents a native image stack as an image container. Scopes become SisImage5D wrappers that are
 * created on demand and cached per scope handle, so lookups by index, string id, numeric id or
 * mapping return the same wrapper for the same scope. The constructor turns the stack's open mode
 * into a fixed set of allowed modifications, which callers test with IsModificationAllowed. Well
 * plate data is read lazily from metadata and kept as a private copy. It is written back through
 * SisWellUtils only when changed, just before the stack itself is saved.
 */
using calnera.browser;
using imagecore.interop;
using imagecore.metadata;
using System;
using System.Collections.Concurrent;
using System.IO;


namespace calnera.ImageAbstraction.Sis
{
  // ReSharper disable once ClassNeverInstantiated.Global
  public class SisImageContainer : IImageContainer, IRestorePointImageContainer
  {
    readonly ImageStackPtr m_imageStack;
    /// <summary>
    /// Wrapper cache keyed by native scope handle; being concurrent, it lets parallel lookups share
    /// one wrapper.
    /// </summary>
    readonly ConcurrentDictionary<IntPtr, SisImage5D> m_images = new ConcurrentDictionary<IntPtr, SisImage5D>();


    #region Construction

    public SisImageContainer(ImageStackPtr imageStack)
    {
      this.m_imageStack = imageStack;

      OpenMode writeMode = this.m_imageStack.WriteMode;
      Modifications modifications = Modifications.Objects; // always allowed even in read only mode

      // Each open-mode flag adds its own group of rights. For example, a writable mode with only
      // ModifyMetaData set ends with Objects, Metadata and AuditTrail, the last two coming from
      // the writable check below.
      if (writeMode.HasFlag(OpenMode.ModifyMetaData))
      {
        modifications |= Modifications.Metadata;
      }

      if (writeMode.HasFlag(OpenMode.ModifyImageData))
      {
        const Modifications dataModifications = Modifications.ChannelSettings |
                                                Modifications.ImageData |
                                                Modifications.PixelSize |
                                                Modifications.OffsetXY |
                                                Modifications.Timestamps |
                                                Modifications.SizeZ;

        modifications |= dataModifications;
      }

      if (writeMode.HasFlag(OpenMode.ModifyStructure))
      {
        const Modifications metadataWriteModifications = Modifications.AuditTrail |
                                                         Modifications.SizeS |
                                                         Modifications.Structure;
        modifications |= metadataWriteModifications;

        const Modifications compressionModifications = Modifications.None;
        if (imageStack.Compression != imagecore.interop.Compression.None)
        {
          modifications |= compressionModifications;
        }
      }

      // Any mode other than ReadOnly grants Metadata and AuditTrail, even without the
      // ModifyMetaData or ModifyStructure flags.
      if (writeMode != OpenMode.ReadOnly)
      {
        const Modifications imagesMetadataModifications = Modifications.Metadata |
                                                          Modifications.AuditTrail;

        modifications |= imagesMetadataModifications;
      }

      this.Modifications = modifications;
      // IsReadOnly reflects only the exact ReadOnly mode; actual rights come from Modifications.
      this.IsReadOnly = writeMode == OpenMode.ReadOnly;
    }

    #endregion Construction

    #region IImageContainer

    public ImageStackPtr ImageStack
    {
      get { return this.m_imageStack; }
    }

    public int ImageCount
    {
      get { return this.m_imageStack.ScopeCount; }
    }

    public string Compression
    {
      get { return this.m_imageStack.CompressionCodec; }
    }

    public IImage5D DefaultImage
    {
      get
      {
        ScopeBasePtr scopeBasePtr = this.m_imageStack.DefaultScope;

        // A null default scope yields null instead of a wrapper.
        return scopeBasePtr.NotNull ? this.InternalGetImage(scopeBasePtr) : null;
      }
    }

    public OpenMode WriteMode
    {
      get
      {
        return this.m_imageStack.WriteMode;
      }
    }

    public DateTime CreationTime
    {
      get
      {
        return this.m_imageStack.CreationTime;
      }
    }

    public DateTime ModificationTime
    {
      get
      {
        return this.m_imageStack.ModificationTime;
      }
    }

    public string Filename
    {
      get
      {
        return this.m_imageStack.Filename;
      }
    }

    public bool IsReadOnly { get; private set; }

    public Modifications Modifications { get; }


    public IImage5D FindMapping(string mapping)
    {
      // Scans linearly in index order and returns the first image whose DimensionMapping matches
      // exactly, or null. Every scope visited gets a wrapper created and cached.
      int imageCount = this.ImageCount;

      for (int i = 0; i < imageCount; ++i)
      {
        IImage5D image = this.GetImageAt(i);

        if (image is not null && image.DimensionMapping == mapping)
        {
          return image;
        }
      }

      return null;
    }

    public IImage5D GetImageAt(int index)
    {
      ScopeBasePtr scopeBasePtr = this.m_imageStack.GetScopeAt(index);

      return scopeBasePtr.NotNull ? this.InternalGetImage(scopeBasePtr) : null;
    }

    public IImage5D GetImage(string id)
    {
      ScopeBasePtr scopeBasePtr = this.m_imageStack.GetScope(id);

      return scopeBasePtr.NotNull ? this.InternalGetImage(scopeBasePtr) : null;
    }

    public IImage5D GetImage(long id)
    {
      ScopeBasePtr scopeBasePtr = this.m_imageStack.FindScope(id);

      return scopeBasePtr.NotNull ? this.InternalGetImage(scopeBasePtr) : null;
    }

    public bool IsModificationAllowed(Modifications modification)
    {
      // Every requested bit must be granted: asking for Metadata | ImageData when only Metadata is
      // allowed returns false.
      return (this.Modifications & modification) == modification;
    }

    public void Close()
    {
      ImageCore.DataCore.Close(this.m_imageStack);
    }

    public void Save()
    {
      // Pending well changes are written into stack metadata first so that the stack save includes
      // them; a null plate removes the stored well entries instead. The dirty flag is cleared
      // whatever the helpers return.
      if (this.m_isWellPlateDirty)
      {
        if (this.WellPlate is null)
        {
          SisWellUtils.RemoveWellStackMetadata(this);
        }
        else
        {
          SisWellUtils.StoreWellPlateMetadata(this, this.WellPlate);
        }

        this.m_isWellPlateDirty = false;
      }

      ImageCore.DataCore.Save(this.m_imageStack);
    }

    /// <summary>
    /// Separate from m_wellPlate so that a null plate can be cached; a stack without plate data is
    /// then queried only once.
    /// </summary>
    bool m_isWellPlateLoaded = false;
    /// <summary>
    /// Set by the WellPlate setter and cleared by Save.
    /// </summary>
    bool m_isWellPlateDirty = false;
    IWellPlateDescriptor m_wellPlate;

    public IWellPlateDescriptor WellPlate
    {
      get
      {
        if (!this.m_isWellPlateLoaded)
        {
          // The flag is set before loading, so a null result is cached as well.
          this.m_isWellPlateLoaded = true;
          this.m_wellPlate = this.LoadWellPlate();
        }

        return this.m_wellPlate;
      }

      set
      {
        // Interface operands compare by reference. Assigning back the instance the getter returned
        // does nothing, while any other instance, even one with equal content, marks the plate
        // dirty. A clone is stored, so later edits to the caller's object do not reach the
        // container.
        if (!this.m_isWellPlateLoaded || this.m_wellPlate != value)
        {
          this.m_wellPlate = value == null ? null : value.Clone();
          this.m_isWellPlateLoaded = true;
          this.m_isWellPlateDirty = true;
        }
      }
    }

    internal IWellPlateDescriptor LoadWellPlate()
    {
      // Builds a plate from the size entry plus every entry carrying the well tag. Returns null
      // when the size is empty. Skips entries whose text is empty or that do not deserialize to a
      // valid well.
      using (IMetadataStore metadataStore = this.ImageStack.CreateMetadataStoreFactory().Create())
      {
        WritableWellPlateDescriptor wellPlateDescriptor = new WritableWellPlateDescriptor();
        WellSize size = ReadWellSize(metadataStore);

        if (size.IsEmpty)
        {
          return null;
        }

        wellPlateDescriptor.Size = size;

        MetadataQuery query = new MetadataQuery()
        {
          Tag = WellDescriptorSerializer.WELL_METADATA_TAG,
          Parts = MetadataEntryParts.Value | MetadataEntryParts.Region
        };

        foreach (MetadataEntry entry in metadataStore.Query(query))
        {
          string jsonString = entry.StringValue;

          if (!string.IsNullOrEmpty(jsonString))
          {
            WellDescriptor well = WellDescriptorSerializer.DeserializeWellDescriptor(jsonString);

            if (well != null && well.IsValid)
            {
              wellPlateDescriptor.SetWell(well);
            }
          }
        }

        return wellPlateDescriptor;
      }
    }

    WellSize ReadWellSize(IMetadataStore store)
    {
      MetadataQuery query = new MetadataQuery
      {
        Name = WellDescriptorSerializer.WELL_PLATE_METADATA_TAG,
        Parts = MetadataEntryParts.Value // only load value
      };

      // The plate size lives in one entry found by name; a missing entry gives WellSize.Empty.
      MetadataEntry entry = store.QueryFirst(query);
      if (entry == null)
        return WellSize.Empty;

      return ParseWellSize(entry.StringValue);
    }

    #endregion IImageContainer

    #region Modifications

    public void RemoveImage(IImage5D image)
    {
      // Removes the cached wrapper before the scope leaves the stack; images of any other IImage5D
      // type are ignored.
      if (image is SisImage5D img)
      {
        this.m_images.TryRemove(img.Scope.Handle, out SisImage5D _);
        this.m_imageStack.RemoveScope(img.Scope);
      }
    }

    #endregion Modifications

    #region Internal

    IImage5D InternalGetImage(ScopeBasePtr scope)
    {
      // GetOrAdd keeps one wrapper per handle. Under contention the factory may run more than
      // once, but only one result is stored and returned.
      return this.m_images.GetOrAdd(scope.Handle, (IntPtr _) => { return new SisImage5D(this, scope); });
    }

    #endregion Internal

    #region Utility functions

    /// <summary>
    /// Expects rows, the letter x, then columns, so "8x12" gives 8 rows and 12 columns. The first
    /// exception stops parsing and keeps what was already read: "8" gives 8 rows and 0 columns, and
    /// null text gives 0 by 0.
    /// </summary>
    static WellSize ParseWellSize(string s)
    {
      int numColumns = 0;
      int numRows = 0;

      try
      {
        s.Trim();
        string[] parts = s.Split('x');
        numRows = Convert.ToInt32(parts[0]);
        numColumns = Convert.ToInt32(parts[1]);
      }
      catch
      {
        // ignore
      }

      return new WellSize(numRows, numColumns);
    }

    #endregion Utility functions

    public RestorePoint CreateRestorePoint(string name, string description)
    {
      // Restore points apply to the whole stack, not to single images.
      return ImageStack.CreateRestorePoint(name, description);
    }

    public void RevertToRestorePoint(long restorePointId)
    {
      ImageStack.RevertToRestorePoint(restorePointId);
    }

    public void DeleteRestorePoint(long restorePointId)
    {
      ImageStack.RemoveRestorePoint(restorePointId);
    }
  }
}
