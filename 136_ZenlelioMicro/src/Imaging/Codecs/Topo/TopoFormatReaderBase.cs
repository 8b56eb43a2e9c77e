/*
 * Defines the shared base for readers of topographic image files. A reader is first bound to a
 * storage item through Initialize. ReadDescription then yields the size, per-axis scale factors
 * and optional metadata, and ReadTopoImageAsFloats fills a caller-supplied float buffer. Derived
 * readers record the binding with SetStorageItem and a parsed header with SetFileInfoValid, and
 * they enforce that order with the ThrowIf guards. The two string helpers decode fixed-length text
 * fields from a header buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;

namespace Zenlelio.Micro.Imaging.Codecs.Topo
{
  internal abstract class TopoFormatReaderBase
  {
    #region Types

    /// <summary>
    /// Parameters that describe the topo image.
    /// </summary>
    public class TopoImageDescription
    {
      #region Constructors

      public TopoImageDescription()
      {
        // NaN marks a scale factor as unknown. The topo codec skips any axis whose factor is still
        // NaN and writes no scaling metadata for it.
        XscaleFactor = YscaleFactor = ZscaleFactor = Double.NaN;
      }
      #endregion

      #region Properties

      public int Width { get; set; }

      public int Height { get; set; }

      public double XscaleFactor { get; set; }

      public double YscaleFactor { get; set; }

      public double ZscaleFactor { get; set; }

      public IDictionary<MetadataItem, object> MetaData { get; set; }

      public enum MetadataItem
      {
        CreationDate,
        ManufacturerId,
        Author,
        CalibrationDate,
        Comment,        
      }
      #endregion
    }
    #endregion

    #region Members

    /// <summary>
    /// SetFileInfoValid sets this once and nothing resets it, so after a header parse
    /// ThrowIfFileInfoNotPresent stops throwing for the rest of the reader's lifetime.
    /// </summary>
    private bool fileInfoValid = false;

    #endregion

    #region Protected
    protected IStorageItem StorageItem { get; private set; }

    protected void SetFileInfoValid()
    {
      fileInfoValid = true;
    }

    protected void SetStorageItem(IStorageItem storageItem)
    {
      this.StorageItem = storageItem;
    }

    protected void ThrowIfNotInitialized()
    {
      // A null storage item means the reader is unbound, so SetStorageItem(null) returns it to the
      // uninitialized state.
      if (StorageItem == null)
        throw new InvalidOperationException("Not initialized.");
    }

    protected void ThrowIfInitialized()
    {
      if (StorageItem != null)
        throw new InvalidOperationException("Already initialized.");
    }

    protected void ThrowIfFileInfoNotPresent()
    {
      if (!fileInfoValid)
        throw new InvalidOperationException("File-information not valid.");
    }

    protected static string GetStringFromBytesAsciiEncoding(byte[] buffer, int offset, int length)
    {
      // The slice is copied first, so an offset or length that runs past the buffer fails in
      // Array.Copy. Under ASCII decoding, bytes above 0x7F come out as '?'.
      byte[] swap = new byte[length];
      Array.Copy(buffer, offset, swap, 0, length);
      var retValue = Encoding.ASCII.GetString(swap);
      return retValue;
    }

    protected static string GetStringFromBytesDosUsEncoding(byte[] buffer, int offset, int length)
    {
      byte[] swap = new byte[length];
      Array.Copy(buffer, offset, swap, 0, length);
      var encoding = Encoding.GetEncoding(437);
      var retValue = encoding.GetString(swap);
      return retValue;
    }
    #endregion

    #region Public

    public abstract void Initialize(IStorageItem storageItem);

    public abstract TopoImageDescription ReadDescription();

    public abstract void ReadTopoImageAsFloats(float[] destArray, int strideInElements);
    #endregion
  }
}
