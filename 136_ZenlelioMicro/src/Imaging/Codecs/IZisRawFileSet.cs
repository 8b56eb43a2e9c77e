using System;
using System.Drawing;
using System.Linq;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Defines a zisraw file set interface.
    /// </summary>
    public interface IZisRawFileSet
    {
        /// <summary>
        /// Gets the zisraw file set capabilities.
        /// </summary>
        CodecCapabilities Capabilities { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the attachment handle should use internal caching or not.
        /// </summary>
        bool CacheAttachmentData { get; set; }

        /// <summary>
        /// Gets the storage item.
        /// </summary>
        /// <value>
        /// The storage item.
        /// </value>
        IStorageItem StorageItem { get; }

        /// <summary>
        /// Opens the specified ZIS RAW document.
        /// </summary>
        /// <param name="storageItem">The storage item.</param>
        void Open(IStorageItem storageItem);

        /// <summary>
        /// Opens an existing instance using support of external file management.
        /// </summary>
        /// <param name="handles">The file handles.</param>
        /// <param name="filenames">The file names.</param>
        /// <param name="reset">if set to <c>true</c> sets the LockFileFlagBitMask to zero state and truncates the files.</param>
        void OpenExisting(IntPtr[] handles, string[] filenames, bool reset);

        /// <summary>
        /// Creates a new ZIS RAW document.
        /// </summary>
        /// <param name="storageItem">The file name.</param>
        /// <param name="subBlockDirectoryAllocationSize">Size of the sub block directory allocation.</param>
        /// <param name="attachmentDirectoryAllocationSize">Size of the attachment directory allocation.</param>
        /// <param name="metadataAllocationSize">Size of the metadata allocation.</param>
        /// <param name="creationFlags">The file creation flags.</param>
        void Create(IStorageItem storageItem, int subBlockDirectoryAllocationSize, int attachmentDirectoryAllocationSize, int metadataAllocationSize, ZisRawFileCreationFlags creationFlags);

        /// <summary>
        /// Creates the specified storage item using an options instance.
        /// </summary>
        /// <param name="storageItem">The storage item.</param>
        /// <param name="creationFlags">The creation flags.</param>
        /// <param name="options">The options.</param>
        void Create(IStorageItem storageItem, ZisRawFileCreationFlags creationFlags, ZisRawFileSetOptions options);

        /// <summary>
        /// Creates a new ZIS RAW document.
        /// </summary>
        /// <param name="storageItem">The file name.</param>
        /// <param name="subBlockDirectoryAllocationSize">Size of the sub block directory allocation.</param>
        /// <param name="attachmentDirectoryAllocationSize">Size of the attachment directory allocation.</param>
        /// <param name="metadataAllocationSize">Size of the metadata allocation.</param>
        /// <param name="creationFlags">The file creation flags.</param>
        /// <param name="fixedMappingSize">The size in [byte] when using memory mapping. If the parameter is not set to zero the file is grown by setting the end-of-file position to the given offset using the preferred method.</param>
        [Obsolete("Will be removed soon. Use the overload with ZisRawFileSetOptions instead.")]
        void Create(IStorageItem storageItem, int subBlockDirectoryAllocationSize, int attachmentDirectoryAllocationSize, int metadataAllocationSize, ZisRawFileCreationFlags creationFlags, long fixedMappingSize);

        /// <summary>
        /// Flushes this instance.
        /// </summary>
        void Flush();

        /// <summary>
        /// Closes this instance.
        /// </summary>
        void Close();

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Delete the target file.
        /// </summary>
        void Delete();

        /// <summary>
        /// Enter file part for writing and return the instance to write to.
        /// </summary>
        /// <param name="filePart">The file part.</param>
        IZisRawFileSet AccessFilePart(int filePart);

        /// <summary>
        /// Gets sub block handles.
        /// </summary>
        /// <returns></returns>
        object[] GetSubBlockHandles();

        /// <summary>
        /// Gets attachment handles.
        /// </summary>
        /// <returns></returns>
        object[] GetAttachmentHandles();

        /// <summary>
        /// Creates an attachment from a BinaryData instance and returns the resulting file's name.
        /// </summary>
        /// <param name="attachment">The binary data instance.</param>
        /// <param name="filePart">The target file part.</param>
        /// <returns></returns>
        string CreateAttachmentForBinaryData(BinaryData attachment, int filePart);

        /// <summary>
        /// Writes the metadata.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        void WriteMetadata(IXPersistable metadata);

        /// <summary>
        /// Writes the metadata in XML string format.
        /// </summary>
        /// <param name="xml">The xml metadata.</param>
        void WriteMetadata(string xml);

        /// <summary>
        /// Reads the metadata.
        /// </summary>
        /// <returns></returns>
        string ReadMetadata();

        /// <summary>
        /// Appends a sub block.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="filePart">The file part.</param>
        /// <param name="compression">The compression.</param>
        /// <param name="alreadyEncoded">if set to <c>true</c> assumed encoded content in case of compressed stream.</param>
        /// <returns></returns>
        object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression, bool alreadyEncoded);

        /// <summary>
        /// Appends a sub block.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="filePart">The file part.</param>
        /// <param name="compression">The compression.</param>
        /// <param name="alreadyEncoded">if set to <c>true</c> assumed encoded content in case of compressed stream.</param>
        /// <param name="quality">compression rate.</param>
        /// <returns></returns>
        object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression, bool alreadyEncoded, int quality);

        /// <summary>
        /// Appends a sub block.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="filePart">The file part.</param>
        /// <param name="compression">The compression.</param>
        /// <param name="alreadyEncoded">if set to <c>true</c> assumed encoded content in case of compressed stream.</param>
        /// <param name="quality">compression rate.</param>
        /// <param name="encoder">Optional sub block encoder.</param>
        /// <returns></returns>
        object AppendSubBlock(
            ImageSubBlock subBlock,
            int filePart,
            ZisRawCompression compression,
            bool alreadyEncoded,
            int quality,
            SubBlockEncoder encoder);

        /// <summary>
        /// Appends a sub block less handle.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="dataSize">Size of the data.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="pixelBounds">The pixel bounds.</param>
        /// <param name="metadata">The metadata.</param>
        /// <param name="attachment">The attachment.</param>
        /// <param name="compression">The compression.</param>
        /// <param name="filePart">The file part.</param>
        /// <returns></returns>
        object AppendSubBlockData(
            IntPtr data,
            long dataSize,
            Zenlelio.Micro.Imaging.PixelType pixelType,
            SubsetBounds bounds,
            SubsetBounds pixelBounds,
            string metadata,
            BinaryData attachment,
            ZisRawCompression compression,
            int filePart);

        /// <summary>
        /// Initializes the given sub-block for subsequent consumption.
        /// </summary>
        /// <param name="subBlockHandle"> A sub-block handle that was gotten via a call to <see
        ///  cref="GetSubBlockHandles" />
        /// .  </param>
        /// <param name="subBlock"> The sub-block. </param>
        void InitializeSubBlock(object subBlockHandle, ImageSubBlock subBlock);

        /// <summary>
        /// Initializes the metadata of the given sub-block for subsequent consumption.
        /// </summary>
        /// <param name="subBlockHandle"> A sub-block handle that was gotten via a call to <see
        ///  cref="GetSubBlockHandles" />
        /// . </param>
        /// <param name="subBlock"> The sub-block. </param>
        void ReadSubBlockMetadata(object subBlockHandle, ImageSubBlock subBlock);

        /// <summary>
        /// Initializes the pixel data of the given sub-block for subsequent consumption.
        /// </summary>
        /// <param name="subBlockHandle">The sub block handle.</param>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="decoderData">The decoder data.</param>
        /// <param name="keepEncoded">The keep encoded.</param>
        /// <returns></returns>
        bool ReadSubBlockPixels(object subBlockHandle, ImageSubBlock subBlock, object decoderData, bool keepEncoded);

        /// <summary>
        /// Attaches pixel data to the given sub-block from a memory mapped file.
        /// </summary>
        /// <param name="subBlockHandle">The sub block handle.</param>
        /// <param name="subBlock">The sub block.</param>
        /// <remarks>
        /// This is useful if multiple processes / threads access the given ZIS RAW file.
        /// </remarks>
        bool TryAttachToMappedFile(object subBlockHandle, ImageSubBlock subBlock);

        /// <summary>
        /// Writes the sub block's content.
        /// </summary>
        /// <param name="subBlockHandle">The sub block handle.</param>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="compression">The compression.</param>
        void WriteSubBlock(object subBlockHandle, ImageSubBlock subBlock, ZisRawCompression compression);

        /// <summary>
        /// Writes the sub block's content.
        /// </summary>
        /// <param name="subBlockHandle">The sub block handle.</param>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="compression">The compression.</param>
        /// <param name="tryUpdateMetadataOnly">if set to <c>true</c> do not actually rewrite the sub block data blob but try to update the metadata only.</param>
        void WriteSubBlock(object subBlockHandle, ImageSubBlock subBlock, ZisRawCompression compression, bool tryUpdateMetadataOnly);

        /// <summary>
        /// Writes the sub block data.
        /// </summary>
        /// <param name="subBlockHandle">The sub block handle.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="pixelBounds">The pixel bounds.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="compression">The compression.</param>
        /// <param name="metadata">The metadata.</param>
        /// <param name="dataFileOffset">The data file offset.</param>
        /// <param name="data">The data.</param>
        /// <param name="dataSize">Size of the data.</param>
        /// <param name="attachmentFileOffset">The attachment file offset.</param>
        /// <param name="attachments">The attachments.</param>
        /// <param name="attachmentSize">Size of the attachment.</param>
        void WriteSubBlockData(
            object subBlockHandle,
            SubsetBounds bounds,
            SubsetBounds pixelBounds,
            Zenlelio.Micro.Imaging.PixelType pixelType,
            ZisRawCompression compression,
            string metadata,
            long dataFileOffset,
            IntPtr data,
            long dataSize,
            long attachmentFileOffset,
            IntPtr attachments,
            int attachmentSize);

        /// <summary>
        /// Reads an attachment.
        /// </summary>
        /// <param name="attachmentHandle">The attachment handle.</param>
        /// <returns></returns>
        BinaryData ReadAttachment(object attachmentHandle);

        /// <summary>
        /// Writes an attachment.
        /// </summary>
        /// <param name="attachmentHandle">The attachment handle.</param>
        /// <param name="attachment">The attachment.</param>
        void WriteAttachment(object attachmentHandle, BinaryData attachment);

        /// <summary>
        /// Reads an attachment from ZISRAW file.
        /// </summary>
        /// <param name="attachmentName">The attachment name.</param>
        /// <returns></returns>
        BinaryData ReadAttachment(string attachmentName);

        /// <summary>
        /// Write an attachment.
        /// </summary>
        /// <param name="attachment">The attachment.</param>
        void WriteAttachment(BinaryData attachment);

        /// <summary>
        /// Write the Thumbnail as Jpeg bitmap.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        void WriteThumbnail(BitmapSource bitmap);

        /// <summary>
        /// Reads the thumbnail bitmap.
        /// </summary>
        BitmapSource ReadThumbnail();

        /// <summary>
        /// Write the preview as Jpeg bitmap.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        void WritePreview(BitmapSource bitmap);

        /// <summary>
        /// Reads the preview bitmap.
        /// </summary>
        BitmapSource ReadPreview();

        /// <summary>
        /// Creates an empty sub-block handle.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="filePart">The file part.</param>
        /// <param name="compression">The data compression mode.</param>
        /// <returns></returns>
        /// <remarks>
        /// This call is useful when using a worker thread pool that writes sub blocks in a lossy compression mode.
        /// The correct file part is not known in the moment of pixel encoding or compression, because sequential ordering
        /// response will act as usual to inject the resulting sub block to the requested file part.
        /// The file part is set via the given sub block.
        /// </remarks>
        object CreateSubBlockHandle(ImageSubBlock subBlock, int filePart, ZisRawCompression compression);

        /// <summary>
        /// Creates an empty attachment blob handle.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="contentFileType">Type of the content file.</param>
        /// <param name="filePart">The file part.</param>
        /// <returns></returns>
        object CreateAttachmentHandle(string name, string contentFileType, int filePart);

        /// <summary>
        /// Temporarily closes a given file part for writing.
        /// </summary>
        /// <param name="filePart">The file part.</param>
        void TemporarilyCloseFilePart(int filePart);

        /// <summary>
        /// Initializes file locking.
        /// </summary>
        void InitializeLocking();
    }
}
