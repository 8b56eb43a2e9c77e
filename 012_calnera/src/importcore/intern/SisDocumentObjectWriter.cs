/*
 * Imports label images as objects instead of pixel data. SetupTarget either works against a
 * supplied object store factory using a placeholder document, or opens or creates the target file,
 * adds missing scopes and begins an object update. WriteToFile widens 8- and 16-bit label tiles to
 * 32 bits and passes each tile to the importer by scope, frame, plane and channel. Close finishes
 * the importer and ends the object update. Channel names from settings take precedence, then names
 * from SetChannelInfo, then generated defaults, which are created only for multi-channel scopes.
 */
using calnera.browser;
using calnera.browser.image;
using calnera.browser.importexport;
using calnera.MediaHandler;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.ObjectLabelImageConversion;
using calnera.ImageAbstraction;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;


namespace importcore.intern
{
  internal class SisDocumentObjectWriter : SisDocumentWriter
  {
    /// <summary>
    /// Created in SetupTarget; while null, ObjectIds is empty.
    /// </summary>
    private Importer m_importer;
    /// <summary>
    /// Taken from the first scope and applied to every tile.
    /// </summary>
    private calnera.ImageAbstraction.PixelType m_labelType;
    /// <summary>
    /// Overwritten for each scope in SetupTarget, so after setup it describes the last scope
    /// processed.
    /// </summary>
    private bool m_isMultiChannel;
    /// <summary>
    /// When set, no file is opened, and tiles skip clipping and region checks.
    /// </summary>
    private IObjectStoreFactory m_objectStoreFactory;
    /// <summary>
    /// When set, every scope index resolves to this one scope.
    /// </summary>
    private ScopeID? m_targetScopeId;
    private IDictionary<ChannelIdentifier, string> m_channelTagOverride;

    /// <summary>
    /// A null settings object leaves the factory, tag overrides and target scope all null.
    /// </summary>
    public SisDocumentObjectWriter(LabelImageImportSettings settings)
    {
      this.m_objectStoreFactory = settings?.ObjectStoreFactory;
      this.m_channelTagOverride = settings?.ChannelTags;
      this.m_targetScopeId = settings?.TargetScope;
      this.m_isMultiChannel = false;
    }

    /// <summary>
    /// Returns true so the runner reserves progress for Close.
    /// </summary>
    public override bool HasWorkInClose => true;

    public IEnumerable<long> ObjectIds => this.m_importer != null ? m_importer.CreatedObjectIds : Enumerable.Empty<long>();

    public override void SetupTarget(
      string filename,
      calnera.ImageAbstraction.StackDescription stackDescription,
      WriteModes mode)
    {
      int count = stackDescription.Scopes.Count;
      // With no scopes nothing is set up and the importer stays null.
      if (count < 1)
        return;
      this.m_labelType = stackDescription.Scopes[0].PixelType;

      if (this.m_objectStoreFactory != null)
      {
        calnera.browser.Document document = new DummyDocument(filename);
        this.m_importer = new Importer(document, this.m_objectStoreFactory, false);
        InitChannelTagOverrides();
        return;
      }

      if (File.Exists(filename))
        this.OpenDocument(filename, Modifications.Objects);
      else
        this.CreateNewStack(filename, stackDescription);

      Document document1 = this.GetDocument();
      IImageContainer imageContainer = document1.ImageContainer;
      this.m_importer = new Importer(document1);
      InitChannelTagOverrides();
      // Example: 3 scopes against a 2-image container need a new image set, which fails when size
      // changes are not allowed.
      if (count > imageContainer.ImageCount && !document1.ImageContainer.IsModificationAllowed(Modifications.SizeS))
        throw new Exception("Unable to import objects to " + filename + ". The file does not support structural modifications.\n\nThe document has fewer imagesets than the import images require.");
      for (int index = 0; index < count; ++index)
      {
        ScopeDescription scope = stackDescription.Scopes[index];
        // The scope Id serves as the image index. An Id at or past the image count creates a new
        // scope instead of reusing one.
        int int32 = Convert.ToInt32(scope.Id);
        IImage5D image;
        if (int32 >= imageContainer.ImageCount)
        {
          ScopeBasePtr image2 = document1.TryGetImageStack().CreateScope(scope);
          if (image2.IsNull)
            throw new Exception("Unable to add new scope " + scope.Id);
          image = document1.ImageContainer.GetImage(image2.Id);
          document1.fireScopeAdded(image);
        }
        else
          image = imageContainer.GetImageAt(int32);
        this.m_isMultiChannel = scope.Channels > 1;
        ScopeID scopeID = this.m_importer.ObjectStoreFactory.GetScopeID(image);
        InitChannelTags(scopeID, scope.Channels);
      }
      InitScopeMapping(imageContainer);
      // Paired with EndObjectUpdate in Close.
      document1.BeginObjectUpdate(false);
    }

    public override void Close(IProgressMonitor monitor)
    {
      // The importer is finished before the object update batch ends.
      m_importer.Finish(monitor);
      Document document = GetDocument();
      document?.EndObjectUpdate(false);
      base.Close(monitor);
    }

    public override int GetScopeSISIndexToIEDIndex(int iedScopeIndex)
    {
      return iedScopeIndex;
    }

    public override void SetChannelInfo(
      ChannelInfo info,
      int scopeIndex,
      int channel)
    {
      // Names are taken only for multi-channel data, matching the rule in InitChannelTags.
      if (string.IsNullOrEmpty(info.ChannelName) || !this.m_isMultiChannel)
        return;
      ScopeID scopeID = GetScopeId(scopeIndex);
      // A negative id signals that there is no document or no image at that index.
      if (scopeID.Value < 0L)
        return;
      ChannelIdentifier key = new ChannelIdentifier(scopeID, channel);
      // Names from the settings overrides are not replaced by names from the file.
      if (this.m_channelTagOverride != null && this.m_channelTagOverride.ContainsKey(key))
        return;
      this.m_importer.ChannelNameMap[key] = info.ChannelName;
    }

    public override void SetDimensionId(int scopeIndex, string dimensionId)
    {
    }

    private ScopeID GetScopeId(int scopeIndex)
    {
      if (this.m_targetScopeId.HasValue)
      return m_targetScopeId.Value;
      Document document = this.GetDocument();
      if (document == null)
        return new ScopeID(-1);
      IImage5D imageAt = document.ImageContainer.GetImageAt(scopeIndex);
      return imageAt == (IImage5D) null ? new ScopeID(-1) : this.m_importer.ObjectStoreFactory.GetScopeID(imageAt);
    }

    protected override void ClipToScopeBounds(
      WriteRegionParams writeParams,
      Document document,
      out Rectangle intersectionRect,
      out calnera.MediaHandler.ImageBuffer intersectionBuffer)
    {
      // In store mode the whole region is written unclipped.
      if (this.m_objectStoreFactory != null)
      {
        intersectionRect = writeParams.region;
        intersectionBuffer = writeParams.dataBuffer;
      }
      else
        base.ClipToScopeBounds(writeParams, document, out intersectionRect, out intersectionBuffer);
    }

    private static unsafe void ConvertToUint32(byte* src, uint* dst, long length)
    {
      for (long index = 0; index < length; ++index)
        dst[index] = (uint) src[index];
    }

    private static unsafe void ConvertToUint32(ushort* src, uint* dst, long length)
    {
      for (long index = 0; index < length; ++index)
        dst[index] = (uint) src[index];
    }

    protected override unsafe bool WriteToFile(
      IntPtr buffer,
      Document document,
      int scopeIndex,
      int frame,
      int plane,
      int channel,
      Rectangle region)
    {
      // Example: a 256x128 UInt16 tile is copied sample by sample into a new 32768-sample UInt32
      // buffer.
      bool flag = this.m_labelType != calnera.ImageAbstraction.PixelType.UInt32;
      using (calnera.ImageAbstraction.ImageBuffer imageBuffer = flag ? calnera.ImageAbstraction.ImageBuffer.CreateNative(calnera.ImageAbstraction.PixelType.UInt32, region.Width, region.Height) : (calnera.ImageAbstraction.ImageBuffer) null)
      {
        if (flag)
        {
          imageBuffer.Allocate();
          uint* dst = (uint*) imageBuffer.DataPtr.ToPointer();
          switch (this.m_labelType) {
            case calnera.ImageAbstraction.PixelType.UInt8:
              ConvertToUint32((byte*) buffer.ToPointer(), dst, imageBuffer.SampleCount);
              buffer = imageBuffer.DataPtr;
              break;
            case calnera.ImageAbstraction.PixelType.UInt16:
              ConvertToUint32((ushort*) buffer.ToPointer(), dst, imageBuffer.SampleCount);
              buffer = imageBuffer.DataPtr;
              break;
          }
        }
        // The converted buffer is disposed when the using block ends, so the importer must be done
        // with the pointer when ImportTile returns.
        this.m_importer.ImportTile(GetScopeId(scopeIndex), frame, plane, channel, region, buffer);
      }
      return true;
    }

    protected override bool CheckCanWriteRegion(WriteRegionParams writeParams)
    {
      if (this.m_objectStoreFactory != null)
        return true;
      Document document = this.GetDocument();
      if (document == null)
        throw new Exception("An error occurred, while writing to a SIS file: No target document available.");
      if (document.ImageContainer.ImageCount < this.GetScopeSISIndexToIEDIndex(writeParams.scope))
        throw new Exception("An error occurred, while writing to a SIS file: Requested scope not available.");
      IImage5D imageAt = document.ImageContainer.GetImageAt(this.GetScopeSISIndexToIEDIndex(writeParams.scope));
      // Returns false, skipping the write, when the tick is past the frame count, the plane is
      // past the Z size, or the region misses the plane rectangle.
      if (imageAt.Bounds.SizeT <= Convert.ToInt32(writeParams.tick) || imageAt.GetSizeZ(writeParams.tick) <= Convert.ToInt32(writeParams.plane) || !imageAt.GetPlaneRectangle(writeParams.tick, writeParams.plane).IntersectsWith(writeParams.region))
        return false;
      return true;
    }

    private void InitChannelTagOverrides()
    {
      if (this.m_channelTagOverride != null)
      {
        // Runs before InitChannelTags, so defaults are never written over these keys.
        foreach (KeyValuePair<ChannelIdentifier, string> keyValuePair in (IEnumerable<KeyValuePair<ChannelIdentifier, string>>) this.m_channelTagOverride)
          this.m_importer.ChannelNameMap[keyValuePair.Key] = keyValuePair.Value;
      }
    }

    private void InitChannelTags(ScopeID scopeId, int channelCount)
    {
      if (!this.m_isMultiChannel)
        return;
      for (int channel = 0; channel < channelCount; ++channel)
      {
        ChannelIdentifier key = new ChannelIdentifier(scopeId, channel);
        if (!this.m_importer.ChannelNameMap.ContainsKey(key))
          this.m_importer.ChannelNameMap[key] = string.Format("Channel_{0}", (object) (channel + 1));
      }
    }
  }
}
