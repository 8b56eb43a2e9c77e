/*
 * Presents one logical ZISRAW file that may be spread over a master file (part 0) and numbered
 * satellite files, each handled by its own ZisRawFile kept in fileParts by part number. Create
 * must run first: it stores the storage item, flags and options, then EnsureFile opens part 0 and,
 * unless UseMasterFileOnly is set, every satellite that already exists beside it. Directory,
 * metadata, thumbnail, preview and named-attachment calls go to part 0. Handle-based calls are
 * routed by the FilePart that GetSubBlockHandles and GetAttachmentHandles stamp onto each segment.
 * Close shuts the satellites before the master.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// This class provides a set of ZisRawFile that can be accessed transparently under the perspective
    /// of one file.
    /// This class provides a high level interface to create and access every aspect of a ZISRAW file.
    /// </summary>
    public class ZisRawFileSet : IZisRawFileSet
    {
        /// <summary>
        /// Replaced by Create; until then it holds the ZisRawFileSetOptions defaults.
        /// </summary>
        ZisRawFileSetOptions options = new ZisRawFileSetOptions();
        /// <summary>
        /// Open part files keyed by part number, with 0 as the master; filled lazily by EnsureFile
        /// and emptied by Close and by a Create that is not in a reopen mode.
        /// </summary>
        ConcurrentDictionary<int, ZisRawFile> fileParts = new();
        /// <summary>
        /// Null until Create runs; EnsureFile throws InvalidOperationException while it is null, so
        /// every part-opening call needs Create first.
        /// </summary>
        IStorageItem storageItem;
        /// <summary>
        /// Passed unchanged to every ZisRawFile that EnsureFile or Create opens, and also consulted
        /// by EnsureFile and TryAttachToMappedFile.
        /// </summary>
        ZisRawFileCreationFlags creationFlags;
        static readonly ILogger Log = new Logger(typeof(ZisRawFileSet));

        public CodecCapabilities Capabilities
        {
            // A fixed set of flags that does not depend on the flags or options given to Create.
            get { return CodecCapabilities.CanAppendSubBlocksInplace | CodecCapabilities.CanUpdateMetadataInplace | CodecCapabilities.SupportsFileMapping | CodecCapabilities.SupportsIncrementalReopen; }
        }

        /// <summary>
        /// Makes sure all attachment data is cacheded when being written
        /// </summary>
        public bool CacheAttachmentData { get; set; }

        /// <summary>
        /// Reading any of these directory or metadata properties opens part 0 on first use, so
        /// Create must already have been called.
        /// </summary>
        public SubBlockDirectorySegment SubBlockDirectorySegment
        {
            get { return EnsureFile(0).SubBlockDirectorySegment; }
        }

        public AttachmentDirectorySegment AttachmentDirectorySegment
        {
            get { return EnsureFile(0).AttachmentDirectorySegment; }
        }

        public MetadataSegment MetadataSegment
        {
            get { return EnsureFile(0).MetadataSegment; }
        }

        public IStorageItem StorageItem
        {
            get
            {
                return storageItem;
            }
        }

        /// <summary>
        /// Lazily enumerates the live dictionary. ConcurrentDictionary lets entries be added or
        /// removed during the loop without throwing, and the order in which parts come out is not
        /// defined.
        /// </summary>
        IEnumerable<ZisRawFile> FileParts
        {
            get
            {
                foreach (var filepart in fileParts)
                {
                    var file = filepart.Value;
                    yield return file;
                }
            }
        }
        /// <summary>
        /// Only part 0 is reset; satellite parts are left as they are.
        /// </summary>
        public void Reset()
        {
            EnsureFile(0).Reset();
        }

        public void Open(IStorageItem storageItem)
        {
            // Read-only open with a 4 MiB write-out size, a 16 MiB ring buffer, zero directory and
            // metadata allocation sizes, a fixed mapping size of 100000000 and sector size 0.
            Create(storageItem, ZisRawFileCreationFlags.ReadOnly, new ZisRawFileSetOptions(1024 * 1024 * 4, 1024 * 1024 * 16, 0, 0, 0, 100000000, 0));
        }

        public void OpenExisting(IntPtr[] handles, string[] filenames, bool reset)
        {
            throw new NotSupportedException();
        }


        [Obsolete("Will be removed soon. Use the overload with ZisRawFileSetOptions instead.")]
        public void Create(IStorageItem storageItem, int subBlockDirectoryAllocationSize, int attachmentDirectoryAllocationSize, int metadataAllocationSize,
            ZisRawFileCreationFlags creationFlags)
        {
            // Forwards with a fixed mapping size of 100000000 bytes.
            Create(storageItem, subBlockDirectoryAllocationSize, attachmentDirectoryAllocationSize, metadataAllocationSize, creationFlags, 100000000);
        }

        public void Create(IStorageItem storageItem, ZisRawFileCreationFlags creationFlags, ZisRawFileSetOptions options)
        {
            this.storageItem = storageItem;
            this.options = options;
            this.creationFlags = creationFlags;
            // A fresh create closes and drops every open part, then opens part 0, which through
            // EnsureFile also picks up existing satellites. In either reopen mode the parts
            // already in fileParts are kept, and each is re-created on its own storage item with
            // the new flags and options. In that case the storageItem argument is only stored, and
            // no new part is opened.
            if (!creationFlags.HasFlag(ZisRawFileCreationFlags.IsReopenMode) && !creationFlags.HasFlag(ZisRawFileCreationFlags.IsIncrementalReopenMode))
            {
                foreach (var file in FileParts)
                {
                    file.Close();
                }

                fileParts.Clear();
                EnsureFile(0);
            }
            else
            {
                foreach (var file in FileParts)
                {
                    file.Create(file.StorageItem, this.creationFlags, this.options);
                }
            }
        }

        /// <summary>
        /// Creates the raw file with the specified allocation sizes.
        /// Call this before calling other methods.
        /// </summary>
        public void Create(IStorageItem storageItem, int subBlockDirectoryAllocationSize, int attachmentDirectoryAllocationSize, int metadataAllocationSize,
            ZisRawFileCreationFlags creationFlags, long fixedMappingSize)
        {
            // The options constructor validates the sizes, so a negative allocation size throws
            // ArgumentOutOfRangeException here, before any part is touched.
            Create(storageItem, creationFlags,
                new ZisRawFileSetOptions(1024 * 1024 * 4, 1024 * 1024 * 16, subBlockDirectoryAllocationSize, attachmentDirectoryAllocationSize, metadataAllocationSize, fixedMappingSize, 0));
        }

        /// <summary>
        /// Flushes all parts after writing operations
        /// </summary>
        public void Flush()
        {
            // Flushes only the parts opened so far.
            foreach (var file in FileParts)
            {
                file.Flush();
            }
        }

        /// <summary>
        /// Closes the file. After calling this function no further operations
        /// may occur.
        /// </summary>
        public void Close()
        {
            ZisRawFile masterFile = null;
            // Iterates a snapshot so the dictionary can be cleared afterwards. Parts that are
            // already closed are skipped, and part 0 is held back so that satellites close first
            // and the master last, after fileParts has been emptied.
            foreach (var filepart in fileParts.ToArray())
            {
                var file = filepart.Value;
                if (file.IsClosed) { continue;}
                if (filepart.Key == 0){ masterFile = file; continue;}
                file.Close();
            }
            fileParts.Clear();
            masterFile?.Close();
        }
        public void Dispose()
        {
            Close();
        }

        public void Delete()
        {
            // Deletes only the parts already opened; their entries stay in fileParts.
            foreach (var file in FileParts)
            {
                file.Delete();
            }
        }
        public IZisRawFileSet AccessFilePart(int filePart)
        {
            // Returns the part's ZisRawFile itself, opening it if needed. CreateAttachmentHandle
            // relies on casting this result back to ZisRawFile.
            return EnsureFile(filePart);
        }

        public object[] GetSubBlockHandles()
        {
            var retHandles = new List<object>();
            // Each part reports its own handles. The part number is stamped onto every
            // SubBlockSegment and its directory entry, so the handle-based methods below can route
            // back to that part through EnsureFile. The order of parts in the result follows
            // dictionary enumeration, which is not defined.
            foreach (var filepart in fileParts)
            {
                int part = filepart.Key;
                var file = filepart.Value;
                object[] handles = file.GetSubBlockHandles();
                foreach (var handle in handles)
                {
                    if (handle is SubBlockSegment subBlockSegment)
                    {
                        subBlockSegment.FilePart = part;
                        subBlockSegment.DirectoryEntry.FilePart = part;
                    }
                }
                retHandles.AddRange(handles);
            }
            return retHandles.ToArray(); ;
        }

        public object[] GetAttachmentHandles()
        {
            var retHandles = new List<object>();
            // Uses the same stamping as for sub-blocks, so ReadAttachment and WriteAttachment by
            // handle find the owning part.
            foreach (var filepart in fileParts)
            {
                int part = filepart.Key;
                var file = filepart.Value;
                object[] handles = file.GetAttachmentHandles();
                foreach (var handle in handles)
                {
                    if (handle is AttachmentSegment attachMentSegment)
                    {
                        attachMentSegment.FilePart = part;
                    }
                }
                retHandles.AddRange(handles);
            }
            return retHandles.ToArray(); 
        }


        public string CreateAttachmentForBinaryData(BinaryData attachment, int filePart)
        {
            // Opens the target part if needed; the part file itself is called with 0 as its part
            // argument.
            return EnsureFile(filePart).CreateAttachmentForBinaryData(attachment, 0);
        }

        public void WriteMetadata(IXPersistable metadata)
        {
            // Metadata goes to every open part, whereas ReadMetadata reads part 0 only.
            foreach (var file in FileParts)
            {
                file.WriteMetadata(metadata);
            }
        }

        public void WriteMetadata(string xml)
        {
            foreach (var file in FileParts)
            {
                file.WriteMetadata(xml);
            }
        }

        public string ReadMetadata()
        {
            return EnsureFile(0).ReadMetadata();
        }

        /// <summary>
        /// Appends a sub block to the file and returns a handle segment to it.
        /// </summary>
        public object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression)
        {
            // Defaults are: not pre-encoded, quality 100 and, through the next overload, no custom
            // encoder.
            return AppendSubBlock(subBlock, filePart, compression, false, 100);
        }

        public object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression, bool alreadyEncoded)
        {
            return AppendSubBlock(subBlock, filePart, compression, alreadyEncoded, 100);
        }

        public object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression, bool alreadyEncoded, int quality)
        {
            return AppendSubBlock(subBlock, filePart, compression, alreadyEncoded, quality, null);
        }

        public object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression, bool alreadyEncoded, int quality, SubBlockEncoder encoder)
        {
            // Opens the target part if needed and returns that part's handle; the part file is
            // called with 0 as its part index.
            return EnsureFile(filePart).AppendSubBlock(subBlock, 0, compression, alreadyEncoded, quality, encoder);
        }

        public object AppendSubBlockData(IntPtr data, long dataSize, PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds, string metadata, BinaryData attachment, ZisRawCompression compression, int filePart )
        {
            // Unlike AppendSubBlock, this passes the set-level filePart on to the part file.
            return EnsureFile(filePart).AppendSubBlockData(data, dataSize, pixelType, bounds, pixelBounds, metadata, attachment, compression, filePart);
        }

        public void InitializeSubBlock(object subBlockHandle, ImageSubBlock subBlock)
        {
            // Only this handle method checks for null arguments.
            if (subBlockHandle == null)
                throw new ArgumentNullException("subBlockHandle");
            if (subBlock == null)
                throw new ArgumentNullException("subBlock");
            // The handle must be a SubBlockSegment, otherwise the cast throws
            // InvalidCastException. Its FilePart chooses the part, so handles from
            // GetSubBlockHandles route correctly.
            SubBlockSegment directoryEntry = (SubBlockSegment)subBlockHandle;
            EnsureFile(directoryEntry.FilePart).InitializeSubBlock(subBlockHandle, subBlock);
        }

        public void ReadSubBlockMetadata(object subBlockHandle, ImageSubBlock subBlock)
        {
            // A null handle fails when FilePart is read; a handle of another type fails the cast
            // with InvalidCastException.
            SubBlockSegment directoryEntry = (SubBlockSegment)subBlockHandle;
            EnsureFile(directoryEntry.FilePart).ReadSubBlockMetadata(subBlockHandle, subBlock);
        }

        public bool TryAttachToMappedFile(object subBlockHandle, ImageSubBlock subBlock)
        {
            SubBlockSegment directoryEntry = (SubBlockSegment)subBlockHandle;
            // A Win32Exception is swallowed only when the set is cross-process synchronized,
            // read-only and on the system paging file all at once. In that case it is logged and
            // reported as a failed attach (false); with any other flag combination it propagates.
            try
            {
                return EnsureFile(directoryEntry.FilePart).TryAttachToMappedFile(subBlockHandle, subBlock);
            }
            catch (Win32Exception _e) when (creationFlags.HasFlag(ZisRawFileCreationFlags.CrossProcessSynchronized) && creationFlags.HasFlag(ZisRawFileCreationFlags.ReadOnly) && creationFlags.HasFlag(ZisRawFileCreationFlags.UseSystemPagingFile))
            {
                // ignoring the access denied for reading
                Log.InfoFormat("Cannot attach to preview file {0} : {1}", storageItem.UserFriendlyUriString, _e);
                return false;
            }
        }

        public bool ReadSubBlockPixels(object subBlockHandle, ImageSubBlock subBlock, object decoderData, bool keepEncoded)
        {
            SubBlockSegment directoryEntry = (SubBlockSegment)subBlockHandle;
            return EnsureFile(directoryEntry.FilePart).ReadSubBlockPixels(subBlockHandle, subBlock, decoderData, keepEncoded);
        }


        /// <summary>
        /// Writes a sub block into the file.
        /// </summary>
        public void WriteSubBlock(object subBlockHandle, ImageSubBlock subBlock, ZisRawCompression compression)
        {
            // Uses false for tryUpdateMetadataOnly.
            WriteSubBlock(subBlockHandle,subBlock,  compression, false);
        }

        public void WriteSubBlock(object subBlockHandle, ImageSubBlock subBlock, ZisRawCompression compression, bool tryUpdateMetadataOnly)
        {
            SubBlockSegment directoryEntry = (SubBlockSegment)subBlockHandle;
            EnsureFile(directoryEntry.FilePart).WriteSubBlock(subBlockHandle, subBlock, compression, tryUpdateMetadataOnly);
        }

        public void WriteSubBlockData(object subBlockHandle, SubsetBounds bounds, SubsetBounds pixelBounds, PixelType pixelType, ZisRawCompression compression, string metadata, long dataFileOffset, IntPtr data, long dataSize, long attachmentFileOffset, IntPtr attachments, int attachmentSize)
        {
            SubBlockSegment directoryEntry = (SubBlockSegment)subBlockHandle;
            EnsureFile(directoryEntry.FilePart).WriteSubBlockData(subBlockHandle, bounds, pixelBounds, pixelType, compression, metadata, dataFileOffset, data,  dataSize,  attachmentFileOffset,  attachments, attachmentSize);
        }

        /// <summary>
        /// Reads the attachment for the specified handle.
        /// </summary>
        /// <returns></returns>
        public BinaryData ReadAttachment(object attachmentHandle)
        {
            // The handle must be an AttachmentSegment; its FilePart, set by GetAttachmentHandles,
            // picks the part.
            AttachmentSegment attachmentSegment = (AttachmentSegment)attachmentHandle;
            return EnsureFile(attachmentSegment.FilePart).ReadAttachment(attachmentHandle);
        }

        public void WriteAttachment(object attachmentHandle, BinaryData attachment)
        {
            AttachmentSegment attachmentHandleSegment = (AttachmentSegment)attachmentHandle;
            EnsureFile(attachmentHandleSegment.FilePart).WriteAttachment(attachmentHandle, attachment);
        }

        /// <summary>
        /// Reads the attachment with the specified name.
        /// </summary>
        public BinaryData ReadAttachment(string attachmentName)
        {
            // A lookup by name searches part 0 only.
            return EnsureFile(0).ReadAttachment(attachmentName);
        }

        /// <summary>
        /// Appends the specified attachment, overriding an attachment of the same name and content type.
        /// </summary>
        public void WriteAttachment(BinaryData attachment)
        {
            // Written to part 0 only; WriteAttachmentToAllSatelliteFiles covers the other parts.
            EnsureFile( 0).WriteAttachment(attachment);
        }

        public void WriteAttachmentToAllSatelliteFiles(BinaryData attachment)
        {
            // Covers every open part except the master at key 0; if no satellites are open,
            // nothing is written.
            IEnumerable<ZisRawFile> files = fileParts.Where(p => p.Key != 0).Select(p => p.Value);
            foreach (var file in files)
            {
                file.WriteAttachment(attachment);
            }
        }


        /// <summary>
        /// Resizes the bitmap image (if necessary) and writes it to file. 
        /// </summary>
        /// <param name="bitmap"></param>
        public void WriteThumbnail(BitmapSource bitmap)
        {
            // Thumbnail and preview live in part 0 only.
            EnsureFile(0).WriteThumbnail(bitmap);
        }

        /// <summary>
        /// Reads the thumbnail image.
        /// </summary>
        /// <returns></returns>
        public BitmapSource ReadThumbnail()
        {
            return EnsureFile(0).ReadThumbnail();
        }


        /// <summary>
        /// Resizes the bitmap image (if necessary) and writes it to file. 
        /// </summary>
        /// <param name="bitmap"></param>
        public void WritePreview(BitmapSource bitmap)
        {
            EnsureFile(0).WritePreview(bitmap);
        }

        /// <summary>
        /// Reads the preview image.
        /// </summary>
        /// <returns></returns>
        public BitmapSource ReadPreview()
        {
            return EnsureFile(0).ReadPreview();
        }

        public object CreateSubBlockHandle(ImageSubBlock subBlock, int filePart, ZisRawCompression compression)
        {
            // Here the part index is passed through to the part file.
            return EnsureFile(filePart).CreateSubBlockHandle(subBlock, filePart, compression);
        }

        public object CreateAttachmentHandle(string name, string contentFileType, int filePart)
        {
            IZisRawFileSet fileSet = AccessFilePart(filePart);
            // Relies on AccessFilePart returning the ZisRawFile itself.
            return ((ZisRawFile)fileSet).CreateAttachmentHandle(name, contentFileType, filePart);
        }

        public void TemporarilyCloseFilePart(int filePart)
        {
            // Opens the part first if it is not yet open; the part file is then called with 0 as
            // its part index.
            IZisRawFileSet file = EnsureFile(filePart);
            ((ZisRawFile)file).TemporarilyCloseFilePart(0);
        }

        public IEnumerable<SubsetBounds> EnumerateSubBlockBounds(int filePart)
        {
            // Lazy: the part is opened now, but bounds are read from its directory entries only
            // when the result is enumerated.
            return EnsureFile(filePart).SubBlockDirectorySegment.Entries.Select(entry => entry.DirectoryEntry.GetBounds());
        }

        public void InitializeLocking()
        {
            // Applies only to parts already opened when this is called.
            foreach (var file in FileParts)
            {
               file?.InitializeLocking();
            }
        }

        [DebuggerStepThrough]
        ZisRawFile EnsureFile(int filePart)
        {
            // Returns an already open part unchanged, so each part number maps to one ZisRawFile
            // until Close or a fresh Create.
            if (fileParts.ContainsKey(filePart))
            {
                return fileParts[filePart];
            }

            var zisRawFilePart = new ZisRawFile();

            // Part 0 uses the set's own storage item.
            var part = this.storageItem;
            if (part == null)
                throw new InvalidOperationException("You must call Create before using this method.");
            
            string sName = storageItem.GetNameWithoutExtension();
            // Satellite items are taken from the same container. Each is named as the base name,
            // then the part number in parentheses, then the original extension; for base name
            // "scan" and part 2 the name starts with "scan(2)". The storage item must be an
            // IStorageComponent, or the cast throws.
            if (filePart > 0)
                part = ((IStorageComponent)storageItem).Container.GetItem($"{storageItem.GetNameWithoutExtension()}({filePart}){storageItem.Extension}");
            zisRawFilePart.Create(part, creationFlags, options);
           
            // hack so that the binary metadata can be updated for the satellite files as well
            if (filePart > 0 && !fileParts.IsEmpty)
            {
                // A satellite takes the PrimaryFileGuid of the first entry fileParts.Values yields
                // and records its own part number in its header. A satellite opened while
                // fileParts is empty keeps its header unchanged.
                zisRawFilePart.FileHeaderSegment.PrimaryFileGuid = fileParts.Values.First().FileHeaderSegment.PrimaryFileGuid;
                zisRawFilePart.FileHeaderSegment.FilePart = filePart;
            }
            // The new part is stored before the discovery below, so it is already in fileParts if
            // that search fails.
            fileParts[filePart] = zisRawFilePart;
            
            // make sure all physical files exist
            if (!creationFlags.HasFlag(ZisRawFileCreationFlags.UseMasterFileOnly) && filePart == 0 && !sName.EndsWith(")"))
            {
                // Runs only when part 0 is opened, master-only mode is off and the base name does
                // not end in ")"; a name such as "scan(1)" is treated as a satellite itself and
                // triggers no search. Each item found by GetStorageParts gets its own ZisRawFile,
                // stored under its index and replacing any entry already there. A
                // PathTooLongException is logged as a warning and the master is still returned,
                // possibly with only some satellites loaded.
                try
                {
                    var definedParts = ZisRawHelpers.GetStorageParts(part);
                    foreach (var filePartItem in definedParts)
                    {
                        var index = filePartItem.Item1;
                        var newPart = filePartItem.Item2;
                        var newFile = new ZisRawFile();
                        newFile.Create(newPart, creationFlags, options);
                        fileParts[index] = newFile;
                    }
                }
                catch (PathTooLongException ex)
                {
                    Log.WarnFormat("EnsureFile(): PathTooLongException {0} ({1}): {2}",
                         part.UserFriendlyUriString, part.UriString, ex);
                }
            }
            return zisRawFilePart;
        }
    }
}
