/*
 * Forwards each IZisRawFileSet member to the wrapped Core instance, so a subclass overrides only
 * the members it changes. Most members are virtual and call the same member on Core with unchanged
 * arguments. Core, StorageItem and the public Dispose are not virtual; Dispose runs the virtual
 * Dispose(bool) and suppresses finalization. Disposing the decorator disposes Core, so the
 * decorator owns the wrapped set for its lifetime.
 */
using System;
using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// class fills in virtual methods with calls to its Core member
    /// this is useful for decorators which only need to override select functions
    /// </summary>
    public abstract class ZisRawFileSetDecorator : IZisRawFileSet
    {
        /// <summary>
        /// A null core is rejected here, so no forwarding member has to check it. Core has only a
        /// getter and cannot be replaced later.
        /// </summary>
        protected ZisRawFileSetDecorator(IZisRawFileSet core)
        {
            Core = core ?? throw new ArgumentNullException("core");
        }

        #region IZisRawFileSet Members

        /// <summary>
        /// Reports the wrapped set's capabilities unless a subclass overrides this.
        /// </summary>
        public virtual CodecCapabilities Capabilities
        {
            get { return Core.Capabilities; }
        }

        /// <summary>
        /// The setter writes straight through, so the flag is stored only on Core.
        /// </summary>
        public virtual bool CacheAttachmentData
        {
            get { return Core.CacheAttachmentData; }
            set { Core.CacheAttachmentData = value; }
        }

        public IZisRawFileSet Core { get; }

        /// <summary>
        /// Not virtual: callers always get Core's storage item, even when a subclass overrides Open
        /// or Create.
        /// </summary>
        public IStorageItem StorageItem
        {
            get { return Core.StorageItem; }
        }

        /// <summary>
        /// Opening acts on Core; the decorator keeps no state of its own to update.
        /// </summary>
        public virtual void Open(IStorageItem storageItem)
        {
            Core.Open(storageItem);
        }
        public virtual void OpenExisting(nint[] handles, string[] filenames, bool reset)
        {
            Core.OpenExisting(handles, filenames, reset);
        }

        /// <summary>
        /// The obsolete overloads forward straight to Core, not to the options overload, so
        /// overriding that overload does not affect calls made through these.
        /// </summary>
        [Obsolete("Will be removed soon. Use the overload with ZisRawFileSetOptions instead.")]
        public virtual void Create(IStorageItem storageItem, int subBlockDirectoryAllocationSize, int attachmentDirectoryAllocationSize, int metadataAllocationSize, ZisRawFileCreationFlags creationFlags)
        {
            Core.Create(storageItem, subBlockDirectoryAllocationSize, attachmentDirectoryAllocationSize, metadataAllocationSize, creationFlags);
        }

        public virtual void Create(IStorageItem storageItem, ZisRawFileCreationFlags creationFlags, ZisRawFileSetOptions options)
        {
            Core.Create(storageItem, creationFlags, options);
        }

        [Obsolete("Will be removed soon. Use the overload with ZisRawFileSetOptions instead.")]
        public virtual void Create(IStorageItem storageItem, int subBlockDirectoryAllocationSize, int attachmentDirectoryAllocationSize, int metadataAllocationSize, ZisRawFileCreationFlags creationFlags, long fixedMappingSize)
        {
            Core.Create(storageItem, subBlockDirectoryAllocationSize, attachmentDirectoryAllocationSize, metadataAllocationSize, creationFlags, fixedMappingSize);
        }

        public virtual void Flush()
        {
            Core.Flush();
        }

        public virtual void Close()
        {
            Core.Close();
        }

        /// <summary>
        /// A subclass that overrides Dispose(bool) without calling the base leaves Core undisposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Core is disposed only when disposing is true; with false nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Core.Dispose();
            }
        }

        public virtual void Delete()
        {
            Core.Delete();
        }

        /// <summary>
        /// Returns Core's result as is, so the file part obtained is not wrapped in this decorator
        /// and a subclass's overrides do not apply to it.
        /// </summary>
        public virtual IZisRawFileSet AccessFilePart(int filePart)
        {
            return Core.AccessFilePart(filePart);
        }

        /// <summary>
        /// The handle objects come from Core and are meant to be passed back to members such as
        /// InitializeSubBlock or ReadAttachment, which forward them unchanged.
        /// </summary>
        public virtual Object[] GetSubBlockHandles()
        {
            return Core.GetSubBlockHandles();
        }

        public virtual Object[] GetAttachmentHandles()
        {
            return Core.GetAttachmentHandles();
        }

        public virtual string CreateAttachmentForBinaryData(BinaryData attachment, int filePart)
        {
            return Core.CreateAttachmentForBinaryData(attachment, filePart);
        }

        public virtual void WriteMetadata(IXPersistable metadata)
        {
            Core.WriteMetadata(metadata);
        }

        public virtual void WriteMetadata(string xml)
        {
            Core.WriteMetadata(xml);
        }

        public virtual string ReadMetadata()
        {
            return Core.ReadMetadata();
        }

        /// <summary>
        /// Each AppendSubBlock overload forwards on its own, so overriding one does not change what
        /// the others do.
        /// </summary>
        public virtual Object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression, bool alreadyEncoded)
        {
            return Core.AppendSubBlock(subBlock, filePart, compression, alreadyEncoded);
        }

        public virtual Object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression, bool alreadyEncoded, int quality)
        {
            return Core.AppendSubBlock(subBlock, filePart, compression, alreadyEncoded, quality);
        }

        public virtual Object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression, bool alreadyEncoded, int quality, SubBlockEncoder encoder)
        {
            return Core.AppendSubBlock(subBlock, filePart, compression, alreadyEncoded, quality, encoder);
        }

        /// <summary>
        /// Raw data, bounds and attachment are handed to Core untouched; this layer does no
        /// encoding.
        /// </summary>
        public virtual Object AppendSubBlockData(nint data, long dataSize, PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds, string metadata, BinaryData attachment, ZisRawCompression compression, int filePart)
        {
            return Core.AppendSubBlockData(data, dataSize, pixelType, bounds, pixelBounds, metadata, attachment, compression, filePart);
        }

        public virtual void InitializeSubBlock(Object subBlockHandle, ImageSubBlock subBlock)
        {
            Core.InitializeSubBlock(subBlockHandle, subBlock);
        }

        public virtual void ReadSubBlockMetadata(Object subBlockHandle, ImageSubBlock subBlock)
        {
            Core.ReadSubBlockMetadata(subBlockHandle, subBlock);
        }

        /// <summary>
        /// Returns Core's result flag unchanged.
        /// </summary>
        public virtual bool ReadSubBlockPixels(Object subBlockHandle, ImageSubBlock subBlock, Object decoderData, bool keepEncoded)
        {
            return Core.ReadSubBlockPixels(subBlockHandle, subBlock, decoderData, keepEncoded);
        }

        public virtual bool TryAttachToMappedFile(Object subBlockHandle, ImageSubBlock subBlock)
        {
            return Core.TryAttachToMappedFile(subBlockHandle, subBlock);
        }

        public virtual void WriteSubBlock(Object subBlockHandle, ImageSubBlock subBlock, ZisRawCompression compression)
        {
            Core.WriteSubBlock(subBlockHandle, subBlock, compression);
        }

        /// <summary>
        /// Same forwarding as the three-argument overload, plus the metadata-only flag.
        /// </summary>
        public virtual void WriteSubBlock(Object subBlockHandle, ImageSubBlock subBlock, ZisRawCompression compression, bool tryUpdateMetadataOnly)
        {
            Core.WriteSubBlock(subBlockHandle, subBlock, compression, tryUpdateMetadataOnly);
        }

        public virtual void WriteSubBlockData(Object subBlockHandle, SubsetBounds bounds, SubsetBounds pixelBounds, PixelType pixelType, ZisRawCompression compression, string metadata, long dataFileOffset, nint data, long dataSize, long attachmentFileOffset, nint attachments, int attachmentSize)
        {
            Core.WriteSubBlockData(subBlockHandle, bounds, pixelBounds, pixelType, compression, metadata, dataFileOffset, data, dataSize, attachmentFileOffset, attachments, attachmentSize);
        }

        /// <summary>
        /// The handle-based and name-based attachment reads forward separately.
        /// </summary>
        public virtual BinaryData ReadAttachment(Object attachmentHandle)
        {
            return Core.ReadAttachment(attachmentHandle);
        }

        public virtual void WriteAttachment(Object attachmentHandle, BinaryData attachment)
        {
            Core.WriteAttachment(attachmentHandle, attachment);
        }

        public virtual BinaryData ReadAttachment(string attachmentName)
        {
            return Core.ReadAttachment(attachmentName);
        }

        public virtual void WriteAttachment(BinaryData attachment)
        {
            Core.WriteAttachment(attachment);
        }

        /// <summary>
        /// Thumbnail and preview reads and writes go straight to Core with the same BitmapSource.
        /// </summary>
        public virtual void WriteThumbnail(System.Windows.Media.Imaging.BitmapSource bitmap)
        {
            Core.WriteThumbnail(bitmap);
        }

        public virtual System.Windows.Media.Imaging.BitmapSource ReadThumbnail()
        {
            return Core.ReadThumbnail();
        }

        public virtual void WritePreview(System.Windows.Media.Imaging.BitmapSource bitmap)
        {
            Core.WritePreview(bitmap);
        }

        public virtual System.Windows.Media.Imaging.BitmapSource ReadPreview()
        {
            return Core.ReadPreview();
        }

        public virtual Object CreateSubBlockHandle(ImageSubBlock subBlock, int filePart, ZisRawCompression compression)
        {
            return Core.CreateSubBlockHandle(subBlock, filePart, compression);
        }

        public virtual Object CreateAttachmentHandle(string name, string contentFileType, int filePart)
        {
            return Core.CreateAttachmentHandle(name, contentFileType, filePart);
        }

        /// <summary>
        /// Forwarded with the same part index; the decorator tracks no open or closed state.
        /// </summary>
        public virtual void TemporarilyCloseFilePart(int filePart)
        {
            Core.TemporarilyCloseFilePart(filePart);
        }

        /// <summary>
        /// Forwarded without arguments.
        /// </summary>
        public virtual void InitializeLocking()
        {
            Core.InitializeLocking();
        }

        #endregion IZisRawFileSet Members
    }
}
