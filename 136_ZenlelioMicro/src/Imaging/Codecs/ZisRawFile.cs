using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Imaging.Utilities;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Storage;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;
using Zenlelio.Micro.Serialization;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Implements the hierarchical meta format introduced with ZEN 2011 SP1 and is used always since
    /// </summary>
    public sealed class ZisRawFile : IZisRawFileSet, IReadAttachment, IDisposable
    {
        private const string FileMappingTagFileExtension = ".pf~";
        private const int LockTimeoutMSec = 30000;
        public const long DefaultFixedMappingSize = 100000000;

        /// <summary>
        /// File extension of a hint file used by the auto save of the ImageExplorer: hint for network locking
        /// </summary>
        public const string NetworkLockingHintFileExtension = ".l";

        private static readonly ILogger Log;
        private static int instanceCounter;
        private readonly int instanceId;
        private readonly object streamLock = new();
        private readonly object attachmentDirectoryLock = new();
        private readonly object subBlockDirectoryLock = new();
        private readonly object attachmentDictionaryLock = new();

        private bool canWriteSubBlockDirectoryIncrementally;
        private ZisRawFileCreationFlags creationFlags;
        private Stream stream;
        private FileHeaderSegment fileHeaderSegment;
        private AttachmentDirectorySegment attachmentDirectorySegment;
        private SubBlockDirectorySegment subBlockDirectorySegment;
        private MetadataSegment metadataSegment;
        private bool isAttachmentDirectoryModified;
        private bool isSubBlockDirectoryModified;
        private bool isHeaderModified;

        private Dictionary<BinaryData, string> attachmentNameByInstanceDictionary;
        private Dictionary<string, BinaryData> attachmentInstanceByNameDictionary;
        private string fileName = "untitled";
        [NotNull]
        private ZisRawFileSetOptions options = new(1024 * 1024 * 4,
            1024 * 1024 * 16,
            100000,
            100000,
            100000,
            DefaultFixedMappingSize);

        private MemoryMappedFile? mappedFile;
        private bool useTempDelayAfterCloseIfPageFileUsed;
        private FileStream fileMappingTagFile;
        private FileStream fileMappingStubFile;
        private IExclusiveLocking exclusiveLockObject;

        static ZisRawFile()
        {
            if (RuntimeConfiguration.GetValue("ZisRawFile.Logging", false))
            {
                Log = new Logger(typeof(ZisRawFile));
            }
            else
            {
                Log = NullLogger.Instance;
            }
        }

        public ZisRawFile()
        {
            instanceId = Interlocked.Increment(ref instanceCounter);
        }

        /// <summary>
        /// This property may be used to disable the use of system page file for file mapping using the appsettings.json file
        /// </summary>
        public static bool AllowSystemPageFileForPreview
        {
            get
            {
                // The setting disables the page file, and 32-bit processes never get it regardless
                // of configuration.
                var allow = !RuntimeConfiguration.GetValue("ZisRawFile.DisableSystemPageFileUse", false);

                // page file file mapping 32 bit seems to cause OutOfMemory exceptions
                if (!Environment.Is64BitProcess)
                    allow = false;

                return allow;
            }
        }

        #region IZisRawFileSet Implementation
        /// <summary>
        /// Gets the ZISRAW-specific codec capabilities.
        /// </summary>
        /// <value>
        /// The capabilities including <see cref="CodecCapabilities.CanAppendSubBlocksInplace"/>,
        /// <see cref="CodecCapabilities.CanUpdateMetadataInplace"/>, <see cref="CodecCapabilities.SupportsFileMapping"/>,
        /// and <see cref="CodecCapabilities.SupportsIncrementalReopen"/>.
        /// </value>
        public CodecCapabilities Capabilities => CodecCapabilities.CanAppendSubBlocksInplace
            | CodecCapabilities.CanUpdateMetadataInplace
            | CodecCapabilities.SupportsFileMapping
            | CodecCapabilities.SupportsIncrementalReopen;

        public FileHeaderSegment FileHeaderSegment
        {
            get
            {
                return fileHeaderSegment;
            }
        }

        public SubBlockDirectorySegment SubBlockDirectorySegment
        {
            get
            {
                return subBlockDirectorySegment;
            }
        }

        public AttachmentDirectorySegment? AttachmentDirectorySegment
        {
            get
            {
                return attachmentDirectorySegment;
            }
        }

        public MetadataSegment MetadataSegment
        {
            get
            {
                return metadataSegment;
            }
        }

        public bool IsClosed
        {
            get
            {
                lock (streamLock)
                {
                    // A stream that can neither read nor write is counted as closed, which covers
                    // a stream that was closed elsewhere but is still referenced.
                    return stream == null || (!stream.CanRead && !stream.CanWrite);
                }
            }
        }

        public bool CanRead
        {
            get
            {
                lock (streamLock)
                {
                    return stream != null && stream.CanRead;
                }
            }
        }

        public bool CanWrite
        {
            get
            {
                lock (streamLock)
                {
                    return stream != null && stream.CanWrite;
                }
            }
        }

        public bool IsSubBlockDirectoryModified
        {
            get
            {
                return isSubBlockDirectoryModified;
            }
        }

        public bool CacheAttachmentData { get; set; }

        /// <summary>
        /// Gets an <see cref="IStorageItem" /> the data of this instance is attached with.
        /// </summary>
        /// <value>The storage item.</value>
        public IStorageItem? StorageItem { get; set; }

        /// <summary>
        /// Returns a string from "image file path" with <see cref="FileMappingTagFileExtension" /> as file extension
        /// which indicates a memory mapped file on disk existent.
        /// </summary>
        /// <param name="imageFileName"></param>
        /// <returns></returns>
        public static string GetPageFileTagFileName(string imageFileName)
        {
            return imageFileName + FileMappingTagFileExtension;
        }

        /// <summary>
        /// Creates a file with <see cref="NetworkLockingHintFileExtension" /> as file extension for the passed
        /// name of file. This hint file indicates to all instances trying to access the specified file that it
        /// maybe is located on a network share and the instances should use the <see cref="NetworkFileLocking"/>
        /// class instead of the <see cref="GlobalMutexLocking"/> class to synchronize network file operations.
        /// </summary>
        /// <param name="fileName">The name of the file to create the hint file for.</param>
        /// <remarks>
        /// The access to the file with the passed name is not checked. The caller of this method needs to
        /// ensure that the passed name of the file can be accessed by all processes possibly trying to modify it.
        /// For this purpose a hint file is created which tells all instances trying to access the file, that the
        /// file may be located on a network share and it is better to use the <see cref="NetworkFileLocking"/>
        /// class instead of the <see cref="GlobalMutexLocking"/> class to synchronize network file operations.
        /// </remarks>
        /// <summary>
        /// Erzeugt eine Netzwerk-Sperrdatei und gibt optional den Handle zurück.
        /// </summary>
        /// <param name="fileName">Datei, für die eine Sperrung erzeugt wird</param>
        /// <param name="keepOpen">
        /// Wenn <c>true</c>, wird die Sperrdatei offen gehalten und der Handle zurückgegeben.
        /// </param>
        /// <returns>
        /// Ein <see cref="FileStream"/>, wenn <paramref name="keepOpen"/> = <c>true</c>,
        /// sonst <c>null</c>.
        /// </returns>
        public static FileStream? CreateHintForNetworkLocking([DisallowNull] string fileName, bool keepOpen = false)
        {
            try
            {
                string fullFileName = Path.GetFullPath(fileName);
                string lockFileName = fullFileName + NetworkLockingHintFileExtension;

                if (keepOpen)
                {
                    // Datei öffnen und Handle zurückgeben
                    var fs = new FileStream(lockFileName,
                                            FileMode.OpenOrCreate,
                                            FileAccess.ReadWrite,
                                            FileShare.ReadWrite,
                                            bufferSize: 1024,
                                            FileOptions.DeleteOnClose);
                    File.SetAttributes(lockFileName, FileAttributes.Hidden);
                    return fs;
                }
                else
                {
                    // Datei kurz öffnen, Attribute setzen und dann wieder schließen
                    using (var fs = new FileStream(lockFileName,
                                                   FileMode.OpenOrCreate,
                                                   FileAccess.ReadWrite,
                                                   FileShare.Delete))
                    {
                        File.SetAttributes(lockFileName, FileAttributes.Hidden);
                    }
                }
            }
            catch (Exception e)
            {
                // ignore
                Log.Error("Error while creating network locking hint: " + e);
            }

            return null;
        }


        /// <summary>
        /// Removes the hint file with <see cref="NetworkLockingHintFileExtension" /> as file extension for
        /// the passed name of file. This hint file indicates to all instances trying to access the specified
        /// file that it maybe is located on a network share and the instances should use the <see cref="NetworkFileLocking"/>
        /// class instead of the <see cref="GlobalMutexLocking"/> class to synchronize network file operations.
        /// </summary>
        /// <param name="fileName">The name of the file to remove the hint file for.</param>
        public static void RemoveHintForNetworkLocking([DisallowNull] string fileName)
        {
            try
            {
                var fullFileName = Path.GetFullPath(fileName);
                var lockFileName = fullFileName + NetworkLockingHintFileExtension;
                File.Delete(lockFileName);
            }
            catch (Exception e)
            {
                // ignore
                Log.Error("Error while deleting network locking hint: " + e);
            }
        }

        /// <summary>
        /// Creates the exclusive object for the passed name of file and <see cref="ZisRawFileCreationFlags" />.
        /// </summary>
        /// <param name="fileName">The name of the file to create the exclusive object for.</param>
        /// <param name="creationFlags">Combination of <see cref="ZisRawFileCreationFlags"/> used to create the exclusive
        /// object.</param>
        public static IExclusiveLocking CreateExclusiveObject(
            [DisallowNull] string fileName,
            ZisRawFileCreationFlags creationFlags)
        {
            string fullFileName = Path.GetFullPath(fileName);
            string lockFileName = fullFileName + NetworkLockingHintFileExtension;

            // A hint file next to the image takes priority over the creation flags. Every process
            // that sees it switches to file-based network locking. Without a hint and without
            // CrossProcessSynchronized, null is returned, and ExclusiveLock is then constructed
            // with null.
            if (File.Exists(lockFileName))
            {
                return new NetworkFileLocking(fullFileName);
            }
            if (creationFlags.HasFlag(ZisRawFileCreationFlags.CrossProcessSynchronized))
            {
                // The mutex name uses only the file name without directory or extension. Two
                // images with the same name in different folders therefore share one mutex.
                return new GlobalMutexLocking(Path.GetFileNameWithoutExtension(fileName));
            }
            return null;
        }

        /// <summary>
        /// Creates a <see cref="ZisRawFile"/> object for the given <see cref="IStorageItem"/>.
        /// </summary>
        /// <param name="storageItem">The <see cref="IStorageItem"/> to open the <see cref="ZisRawFile"/> for.</param>
        /// <seealso cref="Create(IStorageItem,ZisRawFileCreationFlags,ZisRawFileOptions)"/>
        /// <seealso cref="CodecFactory.Open"/>
        public void Open(
            [DisallowNull] IStorageItem storageItem)
        {
            // open read only
            Create(storageItem, 0, 0, 0, ZisRawFileCreationFlags.ReadOnly, 0);
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="handles">The handles</param>
        /// <param name="filenames">The filenames</param>
        /// <param name="reset">if set to <c>true</c>, set the <see cref="IZisRawFile.IsOpened"/> state to <c>false</c>.</param>
        /// <exception cref="NotSupportedException"></exception>
        public void OpenExisting(nint[] handles, string[] filenames, bool reset)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Resets this file to the original opened state without retaining any progress since then.
        /// </summary>
        public void Reset()
        {
            // This re-runs Create on the current stream with the original flags and options. The
            // directories are re-read from the file, and unflushed in-memory changes are
            // discarded.
            this.Create(this.stream, this.creationFlags, this.options);
        }

        /// <summary>
        /// Creates a new file using the name from <paramref name="storageItem" />.
        /// </summary>
        /// <param name="storageItem">The storage item.</param>
        /// <param name="subBlockDirectoryAllocationSize">In the case of a newly created file:
        /// Number of bytes to allocate between sub block directory and attachment directory for new data.</param>
        /// <param name="attachmentDirectoryAllocationSize">In the case of a newly created file:
        /// Initial number of bytes to allocate between attachment directory and meta data for new data.</param>
        /// <param name="metadataAllocationSize">In the case of a newly created file:
        /// Number of bytes to allocate between meta data and end of file for new data.</param>
        /// <param name="creationFlags">Creation flags.</param>
        /// <example>
        /// <code>
        /// var storageItem = new FileStorageItem( @"C:\Temp\test-create.czi" );
        /// var file = new ZisRawFile();
        /// file.Create( storageItem, 1048576, 1048576, 1048576, ZisRawFileCreationFlags.None );
        /// // Do some writing/reading...
        /// file.Close();
        /// </code>
        /// </example>
        public void Create(
            [NotNull] IStorageItem storageItem,
            int subBlockDirectoryAllocationSize,
            int attachmentDirectoryAllocationSize,
            int metadataAllocationSize,
            ZisRawFileCreationFlags creationFlags)
        {
            Create(storageItem, subBlockDirectoryAllocationSize, attachmentDirectoryAllocationSize, metadataAllocationSize, creationFlags, DefaultFixedMappingSize);
        }

        /// <summary>
        /// Create a file
        /// </summary>
        /// <param name="storageItem">the storage item</param>
        /// <param name="options">The options <see cref="ZisRawFileOptions"/> to be used while creating a file.</param>
        /// <param name="creationFlags">Creation flags</param>
        public void Create(
            [NotNull] IStorageItem storageItem,
            ZisRawFileCreationFlags creationFlags,
            [NotNull] ZisRawFileSetOptions options)
        {
            if (storageItem == null)
            {
                throw new ArgumentNullException(nameof(storageItem));
            }

            this.StorageItem = storageItem;

            this.options = options ?? throw new ArgumentNullException(nameof(options));

            // optimize access to local files
            if (storageItem is FileStorageItem)
            {
                Create(storageItem.UriString, creationFlags, options);
            }
            else
            {
                // Non-file storage items are opened as a stream; only FileStorageItem goes through
                // the path-based Create with mapping and locking options.
                StreamOpenMode mode = creationFlags.HasFlag(ZisRawFileCreationFlags.ReadOnly) ? StreamOpenMode.Read : StreamOpenMode.ReadWrite | StreamOpenMode.Create;
                var stream = storageItem.OpenStream(mode);
                Create(stream, creationFlags, options);
            }
        }

        /// <summary>
        /// Create a file
        /// </summary>
        /// <param name="storageItem">the storage item</param>
        /// <param name="subBlockDirectoryAllocationSize">In the case of a newly created file:
        /// Number of bytes to allocate between sub block directory and attachment directory for new data.</param>
        /// <param name="attachmentDirectoryAllocationSize">In the case of a newly created file:
        /// Initial number of bytes to allocate between attachment directory and meta data for new data.</param>
        /// <param name="metadataAllocationSize">In the case of a newly created file:
        /// Number of bytes to allocate between meta data and end of file for new data.</param>
        /// <param name="creationFlags">Creation flags</param>
        /// <param name="fixedMappingSize">Maximum size of file mapping</param>
        public void Create(
            [NotNull] IStorageItem storageItem,
            int subBlockDirectoryAllocationSize,
            int attachmentDirectoryAllocationSize,
            int metadataAllocationSize,
            ZisRawFileCreationFlags creationFlags,
            long fixedMappingSize)
        {
            this.Create(storageItem, creationFlags, new ZisRawFileSetOptions(
               4 * 1024 * 1024,
               16 * 1024 * 1024,
               subBlockDirectoryAllocationSize,
               attachmentDirectoryAllocationSize,
               metadataAllocationSize,
               fixedMappingSize));
        }

        /// <summary>
        /// Create a file
        /// </summary>
        /// <param name="stream">the stream</param>
        /// <param name="creationFlags">Creation flags</param>
        /// <param name="options">The options <see cref="ZisRawFileOptions"/> to be used while creating a file.</param>
        public void Create(
            [NotNull] Stream stream,
            ZisRawFileCreationFlags creationFlags,
            [NotNull] ZisRawFileSetOptions options)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            this.options = options ?? throw new ArgumentNullException(nameof(options));
            this.creationFlags = creationFlags;
            this.canWriteSubBlockDirectoryIncrementally = true;

            if (exclusiveLockObject == null)
            {
                InitializeLocking();
            }

            using (var mutexLock = new ExclusiveLock(exclusiveLockObject, LockTimeoutMSec))
            {
                lock (streamLock)
                {
                    this.fileHeaderSegment = new FileHeaderSegment();

                    this.attachmentDirectorySegment = new AttachmentDirectorySegment();
                    this.attachmentDirectorySegment.MinAllocationSize = options.AttachmentDirectoryAllocationSize;

                    // In incremental reopen mode the in-memory sub block directory is kept if one
                    // exists. The existing entries are then re-read from the stream on top of it
                    // instead of starting from an empty directory.
                    if (!creationFlags.HasFlag(ZisRawFileCreationFlags.IsIncrementalReopenMode) || this.subBlockDirectorySegment == null)
                    {
                        this.subBlockDirectorySegment = new SubBlockDirectorySegment();
                        this.subBlockDirectorySegment.MinAllocationSize = options.SubBlockDirectoryAllocationSize;
                    }

                    this.metadataSegment = new MetadataSegment();
                    this.metadataSegment.MinAllocationSize = options.MetadataAllocationSize;

                    // The previous stream is closed only when a different stream is passed in.
                    // Reset passes the current stream, so that stream must stay open.
                    if (this.stream != null && this.stream != stream)
                    {
                        this.stream.Close();
                    }

                    this.stream = stream;
                    // A zero-length writable stream is treated as a new file. The header and empty
                    // directories get written with their minimum allocations reserved. A
                    // zero-length read-only stream falls through to the read branch, where the
                    // header read fails with "Missing header segment."
                    if ((this.stream.Length == 0) && !creationFlags.HasFlag(ZisRawFileCreationFlags.ReadOnly))
                    {
                        // new file - write file header, attachment directory and metadata
                        InternalFlush(true);
                    }
                    else
                    {
                        // existing file - read file header, attachment directory and metadata and store to this
                        try
                        {
                            this.fileHeaderSegment.ReadFromStream(this.stream);
                        }
                        catch (InvalidDataException)
                        {
                            throw new InvalidDataException("Missing header segment.");
                        }

                        if (fileHeaderSegment.SubBlockDirectoryPosition != 0)
                        {
                            this.stream.Seek(fileHeaderSegment.SubBlockDirectoryPosition, SeekOrigin.Begin);
                            this.subBlockDirectorySegment.ReadFromStream(this.stream);
                        }
                        else
                        {
                            var sf = new ZisRawSegment();
                            sf.ReadHeader(this.stream);
                            if (sf.SegmentType == SegmentType.SubBlockDirectory)
                            {
                                // The segment header read just before is 32 bytes, so stepping
                                // back 32 puts the stream at the segment start, which the
                                // directory reader expects to parse again including its header.
                                // This fallback only runs when the header records no directory
                                // position and the bytes right after the file header happen to
                                // form a sub block directory segment.
                                stream.Seek(-32, SeekOrigin.Current);
                                this.subBlockDirectorySegment.ReadFromStream(this.stream);
                            }
                        }

                        if (fileHeaderSegment.AttachmentDirectoryPosition != 0)
                        {
                            this.stream.Seek(fileHeaderSegment.AttachmentDirectoryPosition, SeekOrigin.Begin);
                            this.attachmentDirectorySegment.ReadFromStream(this.stream);
                        }
                        if (fileHeaderSegment.MetadataPosition != 0)
                        {
                            this.stream.Seek(fileHeaderSegment.MetadataPosition, SeekOrigin.Begin);
                            this.metadataSegment.ReadHeader(this.stream);
                        }
                    }
                }

                // This call happens inside the exclusive lock, after the stream and any mapping
                // have been set up. It needs mappedFile, which the string-based Create assigns
                // before calling here.
                EnsureConsistentNetworkAccess();
            }

            // The dirty flags are cleared only after a successful open. If Create throws partway,
            // the flags keep their previous values.
            this.isHeaderModified = false;
            this.isAttachmentDirectoryModified = false;
            this.isSubBlockDirectoryModified = false;
        }


        /// <summary>
        /// Flushes the data to disk.
        /// </summary>
        public void Flush()
        {
            if (!IsFlushRequired(false))
            {
                return;
            }

            using (var mutexLock = new ExclusiveLock(exclusiveLockObject, LockTimeoutMSec))
            {
                InternalFlush(false);
            }
        }

        /// <summary>
        /// Close
        /// </summary>
        public void Close()
        {
            using (var mutexLock = new ExclusiveLock(exclusiveLockObject, LockTimeoutMSec))
            {
                lock (streamLock)
                {
                    if (stream != null)
                    {
                        // Flush takes the same exclusive lock again while it is already held here.
                        // This relies on ExclusiveLock being re-entrant for the same thread.
                        this.Flush();

                        if (fileMappingTagFile != null)
                        {
                            fileMappingTagFile.Close();
                            fileMappingTagFile = null;
                        }

                        if (fileMappingStubFile != null)
                        {
                            fileMappingStubFile.Close();
                            fileMappingStubFile = null;
                        }

                        // If required, finally copy page file to disk file.
                        if (this.creationFlags.HasFlag(ZisRawFileCreationFlags.UseSystemPagingFile) && this.creationFlags.HasFlag(ZisRawFileCreationFlags.CopySystemPagingFileToDiskFile))
                        {
                            Stopwatch copyTimer = Stopwatch.StartNew();
                            using (var copyStream = new FileStream(this.fileName, FileMode.OpenOrCreate))
                            {
                                this.stream.Seek(0, SeekOrigin.Begin);
                                this.stream.CopyTo(copyStream);
                            }

                            copyTimer.Stop();
                        }

                        var fileStream = this.stream as FileStream;
                        if (fileStream != null)
                        {
                            Log.DebugFormat("ZISRAW{1}: Close FileStream {0}", this.StorageItem?.UriString, this.instanceId);
                        }
                        else
                        {
                            Log.DebugFormat("ZISRAW{1}: Close MappedStream {0}", this.StorageItem?.UriString, this.instanceId);
                        }

                        stream.Close();
                        stream = null;
                    }

                    subBlockDirectorySegment = null;
                    attachmentDirectorySegment = null;
                    fileHeaderSegment = null;
                    metadataSegment = null;

                    attachmentNameByInstanceDictionary = null;
                    attachmentInstanceByNameDictionary = null;

                    if (mappedFile != null)
                    {
                        // With a page-file mapping, disposal is deferred by 50 ms on a background
                        // task instead of running inside both locks. The field is cleared first,
                        // so a later Create builds a new mapping instead of using the one being
                        // disposed.
                        if (this.useTempDelayAfterCloseIfPageFileUsed)
                        {
                            var mappedFileToDispose = this.mappedFile;
                            mappedFile = null;
                            Task.Run(() =>
                            {
                                Thread.Sleep(TimeSpan.FromMilliseconds(50));
                                mappedFileToDispose.Dispose();
                            });
                        }
                        else
                        {
                            mappedFile.Dispose();
                            mappedFile = null;
                        }
                    }
                }
            }

            (exclusiveLockObject as IDisposable)?.Dispose();
            this.exclusiveLockObject = null;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }

        /// <summary>
        /// Delete
        /// </summary>
        public void Delete()
        {
            using (var mutexLock = new ExclusiveLock(exclusiveLockObject, LockTimeoutMSec))
            {
                lock (streamLock)
                {
                    if (stream != null)
                    {
                        stream.Close();
                        stream = null;
                    }
                }
            }
        }

        /// <summary>
        /// Access a part
        /// </summary>
        /// <param name="filePart">the file part</param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        public IZisRawFileSet AccessFilePart(int filePart)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets all sub block handles
        /// </summary>
        /// <returns></returns>
        public object[] GetSubBlockHandles()
        {
            lock (subBlockDirectoryLock)
            {
                int count = SubBlockDirectorySegment.Entries.Count;
                object[] handles = new object[count];

                int index = 0;
                foreach (SubBlockSegment segment in SubBlockDirectorySegment.Entries)
                {
                    handles[index++] = segment;
                }

                return handles;
            }
        }

        /// <summary>
        /// Gets all attachment handles
        /// </summary>
        /// <returns></returns>
        public object[] GetAttachmentHandles()
        {
            lock (attachmentDirectoryLock)
            {
                int count = AttachmentDirectorySegment?.Entries.Count ?? 0;
                object[] handles = new object[count];

                for (int i = 0; i < count; i++)
                {
                    handles[i] = AttachmentDirectorySegment?.Entries[i];
                }

                return handles;
            }
        }

        public string CreateAttachmentForBinaryData(BinaryData attachment, int filePart)
        {
            if (attachmentNameByInstanceDictionary == null)
            {
                attachmentNameByInstanceDictionary = new();
            }
            else
            {
                if (attachmentNameByInstanceDictionary.TryGetValue(attachment, out var foundAttachmentName))
                {
                    return foundAttachmentName;
                }
            }

            // Names are derived from the current entry count plus one; for example, with 3 entries
            // the name is CTX4. The cache only prevents writing the same BinaryData instance
            // twice.
            var attachmentName = "CTX" + (attachmentDirectorySegment.Entries.Count + 1).ToString(CultureInfo.InvariantCulture);

            attachment.Name = attachmentName;

            var newHandle = CreateAttachmentHandle(attachmentName, BinaryDataFormats.Binary, filePart);

            attachmentNameByInstanceDictionary[attachment] = attachmentName;
            WriteAttachment(newHandle, attachment);

            return attachmentName;
        }

        /// <summary>
        /// Reads the meta data xml.
        /// </summary>
        /// <returns>The xml string.</returns>
        /// <remarks>If no meta exist null is returned.</remarks>
        public string? ReadMetadata()
        {
            // This helper returns true when a value is null, which means the caller should stop.
            // It also logs the problem to the local event log.
            Func<object?, string?, bool> NullChecked = (object? obj, string? name) =>
            {
                if (obj == null)
                {
                    ApplicationServiceProvider.Instance?.TryGetService<ILocalEventLogService>()?.Add(new UserInformation(
                        UserInformationType.Error, $"ZisRawFile.ReadMetadata(): {name} is null!"));
                    return true;
                }
                else return false;
            };

            using (var mutexLock = new ExclusiveLock(exclusiveLockObject, LockTimeoutMSec))
            {
                // A failed lock is only logged, and the read still goes ahead without the lock.
                if (!mutexLock.LockTaken)
                {
                    ApplicationServiceProvider.Instance?.TryGetService<ILocalEventLogService>()?.Add(new UserInformation(
                    UserInformationType.Error, "ZisRawFile.ReadMetadata(): MutexLock was not taken!"));
                }
                try
                {
                    if (NullChecked(fileHeaderSegment, nameof(fileHeaderSegment))) return null;
                    if (fileHeaderSegment.MetadataPosition > 0)
                    {
                        lock (streamLock)
                        {
                            if (NullChecked(stream, nameof(stream)) || NullChecked(metadataSegment, nameof(metadataSegment))) return null;
                            stream.Seek(fileHeaderSegment.MetadataPosition, SeekOrigin.Begin);
                            metadataSegment.ReadFromStream(stream);
                        }
                    }
                }
                catch (Win32Exception e)
                {
                    // Only read-only, cross-process, page-file-backed opens swallow this Win32
                    // error. In that case, the previously cached Xml is returned.
                    if (this.creationFlags.HasFlag(ZisRawFileCreationFlags.CrossProcessSynchronized)
                        && this.creationFlags.HasFlag(ZisRawFileCreationFlags.ReadOnly)
                        && this.creationFlags.HasFlag(ZisRawFileCreationFlags.UseSystemPagingFile))
                    {
                        // Cannot read shared czi
                        Log.InfoFormat("Cannot access shared file {0} : {1}", this.StorageItem?.UriString, e);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            if (NullChecked(metadataSegment, nameof(metadataSegment))) return null;
            return metadataSegment.Xml;
        }

        /// <summary>
        /// Writes meta data.
        /// </summary>
        /// <param name="metadata">The meta data.</param>
        /// <remarks>This method is automatically called when flushing this instance.</remarks>
        public void WriteMetadata(IXPersistable metadata)
        {
            EnsureWriteAccess();

            var storage = new XStorage("ImageDocument");
            storage.SaveElementData("Metadata", metadata); // as for UnfoldedImageDocument "Metadata" is needed
            var xml = storage.ToString();

            WriteMetadata(xml);
        }

        /// <summary>
        /// Writes meta data.
        /// </summary>
        /// <param name="xml">The xml string.</param>
        /// <remarks>This method is automatically called when flushing this instance.</remarks>
        public void WriteMetadata(string xml)
        {
            EnsureWriteAccess();
            // The Xml is assigned before the lock is taken and before the segment is written.
            metadataSegment.Xml = xml;
            using var mutexLock = new ExclusiveLock(exclusiveLockObject, LockTimeoutMSec);
            if(!mutexLock.LockTaken)
            {
                ApplicationServiceProvider.Instance?.TryGetService<ILocalEventLogService>()?.Add(new UserInformation(
                    UserInformationType.Error, "ZisRawFile.WriteMetadata(): MutexLock was not taken!"));
            }
            lock (streamLock)
            {
                metadataSegment.WriteToStream(stream);

                // Writing may relocate the metadata segment when the new Xml no longer fits its
                // allocation. In that case the header is rewritten at once so that it points to
                // the new position.
                if (fileHeaderSegment.MetadataPosition != metadataSegment.FilePosition)
                {
                    fileHeaderSegment.MetadataPosition = metadataSegment.FilePosition;
                    isHeaderModified = true;

                    fileHeaderSegment.WriteToStream(stream);
                }

                stream.Flush();
            }
        }

        /// <summary>
        /// Appends a sub block.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="filePart">The file part.</param>
        /// <param name="compression">The compression.</param>
        /// <returns>The sub block handle.</returns>
        public object? AppendSubBlock(
            ImageSubBlock subBlock,
            int filePart,
            ZisRawCompression compression)
        {
            return AppendSubBlock(subBlock, filePart, compression, false);
        }

        /// <summary>
        /// Appends a sub block.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="filePart">The file part.</param>
        /// <param name="compression">The compression.</param>
        /// <param name="alreadyEncoded">if set to <c>true</c> the data is provided already encoded.</param>
        /// <returns>The sub block handle.</returns>
        public object? AppendSubBlock(
            ImageSubBlock subBlock,
            int filePart,
            ZisRawCompression compression,
            bool alreadyEncoded)
        {
            return AppendSubBlock(subBlock, filePart, compression, alreadyEncoded, 100);
        }

        /// <summary>
        /// Appends a sub block.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="filePart">The file part.</param>
        /// <param name="compression">The compression.</param>
        /// <param name="alreadyEncoded">if set to <c>true</c> the data is provided already encoded.</param>
        /// <param name="quality">The quality of the encoded color data. 0 (low quality) to 100 (high quality)</param>
        /// <returns>The sub block handle.</returns>
        public object? AppendSubBlock(
            ImageSubBlock subBlock,
            int filePart,
            ZisRawCompression compression,
            bool alreadyEncoded,
            int quality)
        {
            return AppendSubBlock(subBlock, filePart, compression, alreadyEncoded, quality, null);
        }

        /// <summary>
        /// Appends a sub block.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="filePart">The file part.</param>
        /// <param name="compression">The compression.</param>
        /// <param name="alreadyEncoded">if set to <c>true</c> the data is provided already encoded.</param>
        /// <param name="quality">The quality of the encoded color data. 0 (low quality) to 100 (high quality)</param>
        /// <param name="encoder">The <see cref="SubBlockEncoder"/> to use for encoding or <c>null</c> to
        /// to automatically select a suitable encoding plugin.</param>
        /// <returns>The sub block handle.</returns>
        public object? AppendSubBlock(
            ImageSubBlock subBlock,
            int filePart,
            ZisRawCompression compression,
            bool alreadyEncoded,
            int quality,
            SubBlockEncoder? encoder)
        {
            var segment = new SubBlockSegment();

            lock (streamLock)
            {
                if (this.stream == null || !this.stream.CanWrite)
                {
                    return null;
                }

                segment.WriteSubBlockToStream(
                    this.stream,
                    subBlock,
                    compression,
                    alreadyEncoded, 
                    quality,
                    encoder);

                // Mapping right after the append lets the sub block's pixels reference the mapped
                // file. This requires that mappedFile is not null.
                if (this.creationFlags.HasFlag(ZisRawFileCreationFlags.MemoryMapSubBlockDataAfterAppend))
                {
                    segment.MapSubBlockPixelsInStream(this.stream, mappedFile, subBlock);
                }

                lock (subBlockDirectoryLock)
                {
                    subBlockDirectorySegment.Entries.AddIfNecessary(segment);
                    isSubBlockDirectoryModified = true;
                }

                // URB writer streams are not flushed after each append.
                if (!(this.stream is IUrbWriterStream))
                {
                    this.stream.Flush();
                }
            }

            return segment;
        }

        /// <summary>
        /// Appends a sub block.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="dataSize">Size of the data.</param>
        /// <param name="pixelType">The pixel type.</param>
        /// <param name="bounds">The cambounds.</param>
        /// <param name="pixelBounds">The pixelbounds.</param>
        /// <param name="metadata">The metadata.</param>
        /// <param name="attachment">The attachment.</param>
        /// <param name="compression">The compression.</param>
        /// <param name="filePart">The file part.</param>
        /// <returns>
        ///     The file position.
        /// </returns>
        /// <remarks>
        /// This method adds image data from the passed pointer, so it is this methods responsibility to
        /// free the allocated memory by the caller.
        /// </remarks>
        public object? AppendSubBlockData(
            nint data,
            long dataSize,
            Imaging.PixelType pixelType,
            SubsetBounds bounds,
            SubsetBounds pixelBounds,
            string metadata,
            BinaryData attachment,
            ZisRawCompression compression,
            int filePart)
        {
            EnsureWriteAccess();

            var subBlock = new ImageSubBlock();
            subBlock.Initialize(pixelType, bounds, pixelBounds);
            subBlock.Data.SetData(data, dataSize);
            subBlock.Metadata.LoadFromXmlString<ImageSubBlockMetadata>(metadata);
            subBlock.Attachment = attachment;

            return AppendSubBlock(subBlock, filePart, compression, true);
        }

        /// <summary>
        /// Initializes a sub block.
        /// </summary>
        /// <param name="subBlockHandle">The sub block handle.</param>
        /// <param name="subBlock">The sub block.</param>
        public void InitializeSubBlock(object subBlockHandle, ImageSubBlock subBlock)
        {
            if (subBlockHandle == null)
            {
                throw new ArgumentNullException(nameof(subBlockHandle));
            }

            if (subBlock == null)
            {
                throw new ArgumentNullException(nameof(subBlock));
            }

            var segment = (SubBlockSegment)subBlockHandle;

            var bounds = segment.DirectoryEntry.GetBounds();
            var pixelBounds = segment.DirectoryEntry.GetPixelBounds();

            subBlock.Initialize((Imaging.PixelType)segment.DirectoryEntry.PixelType, bounds, pixelBounds);
            subBlock.PyramidType = segment.DirectoryEntry.PyramidType;
            subBlock.OriginalCompressionMethod = ZisRawHelpers.CompressionMethodFromRawCompression(segment.Compression);
        }

        public void WriteSubBlock(object subBlockHandle, ImageSubBlock subBlock, ZisRawCompression compression)
        {
            WriteSubBlock(subBlockHandle, subBlock, compression, false);
        }

        /// <summary>
        /// Writes the sub block to the file.
        /// </summary>
        /// <param name="subBlockHandle">The sub block handle.</param>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="compression">The compression.</param>
        /// <param name="tryUpdateMetadataOnly">set to true if only the metadata of the subblock
        ///     should be updated.</param>
        public void WriteSubBlock(object subBlockHandle, ImageSubBlock subBlock, ZisRawCompression compression, bool tryUpdateMetadataOnly)
        {
            EnsureWriteAccess();

            lock (streamLock)
            {
                bool writeBinary = true;

                if (tryUpdateMetadataOnly)
                {
                    var segment = (SubBlockSegment)subBlockHandle;
                    byte[] oldMeta;
                    // Only a metadata update whose binary section is unchanged avoids the full
                    // rewrite. That path keeps the directory incrementally writable.
                    if (segment.CanUpdateMetadataInPlace(subBlock, out oldMeta))
                    {
                        // binary content section looks the same. overwrite just metadata:
                        segment.WriteSubBlockMetadataToStream(this.stream, subBlock, oldMeta);

                        writeBinary = false;
                    }
                }

                if (writeBinary)
                {
                    this.canWriteSubBlockDirectoryIncrementally = false;

                    var segment = (SubBlockSegment)subBlockHandle;
                    long pos = segment.FilePosition;

                    if (compression == ZisRawCompression.JpegXrFile || compression == ZisRawCompression.JpgFile)
                    {
                        // we do not have the original image encoded, so we just write the pixel data, cannot write thumbnail
                        segment.WriteSubBlockToStream(this.stream, subBlock, compression, false, 100, null);
                    }
                    else
                    {
                        segment.WriteSubBlockToStream(this.stream, subBlock, compression, true, 100, null);
                    }

                    if (this.creationFlags.HasFlag(ZisRawFileCreationFlags.UseFileMapping))
                    {
                        // Must always remap when pixel data has changed.
                        // This is why we look for a change in position. The pixel data is located at the end of the segment,
                        // when compressed, so the position changed in case of writing compressed data.
                        // Otherwise the status ZisRawSegmentDataMapping.HasDirectAccess must be present.
                        if (pos != segment.FilePosition || subBlock.RequiredMemoryCapacity > 0)
                        {
                            segment.MapSubBlockPixelsInStream(this.stream, mappedFile, subBlock);
                            subBlock.RequiredMemoryCapacity = 0;
                        }
                    }

                    lock (subBlockDirectoryLock)
                    {
                        subBlockDirectorySegment.Entries.AddIfNecessary(segment);
                    }

                    this.stream.Flush();
                    this.isSubBlockDirectoryModified = true;
                }
            }
        }

        /// <summary>
        /// Writes sub-block data.
        /// </summary>
        /// <param name="subBlockHandle">The sub-block handle.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="pixelBounds">The pixel bounds (upsampled to highest pyramid layer).</param>
        /// <param name="pixelType">Type of the pixel data.</param>
        /// <param name="compression">The compression.</param>
        /// <param name="metadata">The metadata.</param>
        /// <param name="dataFileOffset">File offset of bitmap segment.</param>
        /// <param name="data">The bitmap data.</param>
        /// <param name="dataSize">Size of the bitmap data.</param>
        /// <param name="attachmentFileOffset">File offset of attachment segment.</param>
        /// <param name="attachments">The attachments.</param>
        /// <param name="attachmentSize">Size of the attachments.</param>
        public void WriteSubBlockData(
            object subBlockHandle,
            SubsetBounds bounds,
            SubsetBounds pixelBounds,
            Imaging.PixelType pixelType,
            ZisRawCompression compression,
            string metadata,
            long dataFileOffset,
            nint data,
            long dataSize,
            long attachmentFileOffset,
            nint attachments,
            int attachmentSize)
        {
            EnsureWriteAccess();

            lock (streamLock)
            {
                this.canWriteSubBlockDirectoryIncrementally = false;

                var segment = (SubBlockSegment)subBlockHandle;
                segment.WriteSubBlockDataToStream(
                    this.stream,
                    bounds,
                    pixelBounds,
                    pixelType,
                    compression,
                    metadata,
                    dataFileOffset,
                    data,
                    dataSize,
                    attachmentFileOffset,
                    attachments,
                    attachmentSize);

                lock (subBlockDirectoryLock)
                {
                    subBlockDirectorySegment.Entries.AddIfNecessary(segment);
                }

                this.stream.Flush();
                this.isSubBlockDirectoryModified = true;
            }
        }

        public BinaryData? ReadAttachment(string attachmentName)
        {
            if (!CacheAttachmentData)
            {
                return InternalReadAttachment(attachmentName);
            }

            BinaryData binaryData;

            lock (attachmentDictionaryLock)
            {
                if (attachmentInstanceByNameDictionary == null)
                {
                    attachmentInstanceByNameDictionary = new();
                }

                // Cached instances are shared among callers, and a missing name is not cached, so
                // it is read again on the next request.
                attachmentInstanceByNameDictionary.TryGetValue(attachmentName, out binaryData);
            }

            if (binaryData == null)
            {
                binaryData = InternalReadAttachment(attachmentName);

                if (binaryData != null)
                {
                    lock (attachmentDictionaryLock)
                    {
                        attachmentInstanceByNameDictionary[attachmentName] = binaryData;
                    }
                }
            }

            return binaryData;
        }

        public BinaryData? ReadAttachment(object attachmentHandle)
        {
            var segment = (AttachmentSegment)attachmentHandle;
            return InternalReadAttachment(segment);
        }

        public void WriteAttachment(BinaryData attachment)
        {
            EnsureWriteAccess();

            var segment = FindAttachmentSegment(attachment.Name);

            if (segment == null)
                segment = new AttachmentSegment();

            WriteAttachment(segment, attachment);
        }

        public void WriteAttachment(object attachmentHandle, BinaryData attachment)
        {
            EnsureWriteAccess();

            var segment = (AttachmentSegment)attachmentHandle;

            lock (streamLock)
            {
                segment.WriteDataToStream(this.stream, attachment);
            }

            lock (attachmentDirectoryLock)
            {
                if (!this.attachmentDirectorySegment.Entries.Contains(segment))
                {
                    this.attachmentDirectorySegment.Entries.Add(segment);
                }

                isAttachmentDirectoryModified = true;
            }

            // This flush happens under streamLock.
            lock (streamLock)
            {
                stream.Flush();
            }
        }

        public void WriteThumbnail(BitmapSource bitmap)
        {
            WriteJpgCompressedBitmapAttachment(bitmap, "Thumbnail");
        }

        public BitmapSource? ReadThumbnail()
        {
            return ReadBitmapAttachment("Thumbnail");
        }

        public void WritePreview(BitmapSource bitmap)
        {
            WriteJpgCompressedBitmapAttachment(bitmap, "Preview");
        }

        public BitmapSource? ReadPreview()
        {
            return ReadBitmapAttachment("Preview");
        }

        public void ReadSubBlockMetadata(object subBlockHandle, ImageSubBlock subBlock)
        {
            var segment = (SubBlockSegment)subBlockHandle;

            lock (streamLock)
            {
                segment.ReadSubBlockMetadataFromStream(this.stream, subBlock);
            }
        }

        public bool TryAttachToMappedFile(object subBlockHandle, ImageSubBlock subBlock)
        {
            var segment = (SubBlockSegment)subBlockHandle;

            lock (streamLock)
            {
                if (this.mappedFile == null)
                {
                    return false;
                }

                return segment.MapSubBlockPixelsInStream(this.stream, this.mappedFile, subBlock);
            }
        }

        [Obsolete("Use overload with file part")]
        public object? AppendSubBlockData(
            nint data,
            long dataSize,
            Imaging.PixelType pixelType,
            SubsetBounds bounds,
            SubsetBounds pixelBounds,
            string metadata,
            BinaryData attachment,
            ZisRawCompression compression)
        {
            return AppendSubBlockData(
                data,
                dataSize,
                pixelType,
                bounds,
                pixelBounds,
                metadata,
                attachment,
                compression,
                0);
        }

        /// <summary>
        /// Reads the pixel data stored in a sub-block.
        /// </summary>
        /// <param name="subBlockHandle">the sub-block handle</param>
        /// <param name="subBlock">the sub block</param>
        /// <param name="decoderData">an optional parameter with data the decoder can use</param>
        /// <param name="keepEncoded">if set to <c>true</c> the ZisRawDecoding process won't decode the data.</param>
        /// <returns></returns>
        public bool ReadSubBlockPixels(object subBlockHandle, ImageSubBlock subBlock, object decoderData, bool keepEncoded)
        {
            var segment = (SubBlockSegment)subBlockHandle;

            // The stream lock is handed to the segment so that it can lock only around its own
            // stream access.
            if (!segment.ReadSubBlockPixelsFromStream(this.stream, subBlock, keepEncoded, streamLock))
            {
                return false;
            }

            if (IsRawDataCompression(segment.Compression))
            {
                // Raw-encoded data is decoded by a plug-in keyed on the compression name. Decoders
                // may read attachments through this instance, so caching is switched on
                // permanently from this point on.
                CacheAttachmentData = true;
                DecodeData(subBlock, this, segment);
            }

            if (segment.AttachmentSize > 0)
            {
                lock (streamLock)
                {
                    segment.ReadSubBlockAttachmentsFromStream(this.stream, subBlock);
                }
            }

            return true;
        }

        public object CreateSubBlockHandle(ImageSubBlock subBlock, int filePart, ZisRawCompression compression)
        {
            var segment = new SubBlockSegment()
            {
                FilePart = filePart
            };

            segment.DirectoryEntry.Initialize(subBlock);
            segment.Compression = compression;

            return segment;
        }

        public object CreateAttachmentHandle(string name, string contentFileType, int filePart)
        {
            var segment = new AttachmentSegment() { FilePart = filePart };

            segment.DirectoryEntry.Name = name;
            segment.DirectoryEntry.ContentFileType = contentFileType;

            return segment;
        }

        /// <summary>
        /// Temporarily close a raw file.
        /// </summary>
        /// <param name="filePart">The file part.</param>
        public void TemporarilyCloseFilePart(int filePart)
        {
            // Currently not implemented.
        }

        /// <summary>
        /// Enumerates all sub block bounds available in this instance.
        /// </summary>
        /// <returns>An IEnumerable of SubsetBounds.</returns>
        public IEnumerable<SubsetBounds> EnumerateSubBlockBounds()
        {
            lock(subBlockDirectoryLock)
            {
                // The result is materialized while the lock is held, so that callers enumerate a
                // snapshot instead of the live list.
                return this.SubBlockDirectorySegment.Entries.Select(entry => entry.DirectoryEntry.GetBounds()).ToArray();
            }
        }

        public void InitializeLocking()
        {
            (exclusiveLockObject as IDisposable)?.Dispose();
            // This uses the current fileName. On the stream-only path that is still "untitled"
            // unless a path-based Create ran earlier.
            this.exclusiveLockObject = CreateExclusiveObject(fileName, creationFlags);
        }
        #endregion IZisRawFileSet Implementation

        private static void DecodeData(ImageSubBlock subBlock, IReadAttachment readAttachment, SubBlockSegment segment)
        {
            ZisRawCompression compression = segment.Compression;

            if (IsRawDataCompression(compression))
            {
                var serviceProvider = ApplicationServiceProvider.Instance;
                var plugInProvider = serviceProvider.TryGetService<IPlugInProvider>();
                // If there is no plug-in for the key, the data stays as it was read, and the
                // method still reports success.
                IRawImageDataDecoder imageDecoder = plugInProvider.InstanceFromPlugInKey<IRawImageDataDecoder>(typeof(IRawImageDataDecoder), compression.ToString());

                if (imageDecoder != null)
                {
                    Stopwatch sw = Stopwatch.StartNew();

                    imageDecoder.DecodeData(subBlock, readAttachment, compression);
                    sw.Stop();
                }
            }
        }

        private static bool IsRawDataCompression(ZisRawCompression compression)
        {
            // Any compression not listed here counts as raw and is routed to a decoder plug-in.
            return compression != ZisRawCompression.Uncompressed &&
                compression != ZisRawCompression.JpegXrFile &&
                compression != ZisRawCompression.JpgFile &&
                compression != ZisRawCompression.Zstd0 &&
                compression != ZisRawCompression.Zstd1;
        }

        /// <summary>
        /// Check, if a file is on a remote drive
        /// </summary>
        /// <param name="fileName">the name of the file</param>
        /// <returns>true if remote drive was found</returns>
        private static bool IsOnRemoteDrive(string? fileName)
        {
            bool result = false;

            if (fileName != null)
            {
                // UNC paths are treated as remote without querying the drive. Otherwise the drive
                // type decides, and any failure counts as local.
                result = fileName.StartsWith(@"\\");

                if (!result)
                {
                    try
                    {
                        var root = Path.GetPathRoot(fileName);
                        var drive = new DriveInfo(root);
                        result = drive.DriveType == DriveType.Network;
                    }
                    catch
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        private void Create(string fileName, ZisRawFileCreationFlags creationFlags, ZisRawFileSetOptions options)
        {
            fileName = Path.GetFullPath(fileName);

            this.fileName = fileName;
            this.creationFlags = creationFlags;
            this.options = options;
            this.useTempDelayAfterCloseIfPageFileUsed = false;

            if (this.exclusiveLockObject == null)
            {
                InitializeLocking();
            }

            using var mutexLock = new ExclusiveLock(exclusiveLockObject, LockTimeoutMSec);

            // An existing tag file means a page-file mapping of this image is in use, so this
            // opener joins that mapping. It does so even for read-only access, since the on-disk
            // file may only be a stub.
            if (File.Exists(GetPageFileTagFileName(fileName)))
            {
                // A mapped file is already existent, use it.
                creationFlags |= ZisRawFileCreationFlags.UseSystemPagingFile;
            }
            else if(creationFlags.HasFlag(ZisRawFileCreationFlags.ReadOnly))
            {
                // The CziReader wants to open the file read-only and only add it
                // to the MultiCziReader as a reference, which means it never
                // writes anything to the source file, while the
                // ZisRawSegment.CachedData will be internally cached in a way
                // that still allows for the CziReader to lock on the original file.
                // In this case we don't need to store data to the pagefile and
                // we can remove the flag if still existent.
                // Note: This is being set in MultiCziReaderOpen.BeginOpen.
                creationFlags &= ~ZisRawFileCreationFlags.UseSystemPagingFile;
            }

            Stream streamToUse = null;
            string fileMappingName = null;

            if (creationFlags.HasFlag(ZisRawFileCreationFlags.UseFileMapping))
            {
                MemoryCreationModes creationMode = MemoryCreationModes.SharedReadWrite;
                bool mappingReused = false;

                // Bei allen re-cration flags wollen wir normalerweise, dass die Datei erhalten bleibt
                if (!creationFlags.HasFlag(ZisRawFileCreationFlags.IsIncrementalReopenMode) || mappedFile == null ||
                    creationFlags.HasFlag(ZisRawFileCreationFlags.UseSystemPagingFile))
                {
                    // On a reopen of a page-file mapping that is still alive, the current stream
                    // is reused. Recreating the mapping here would discard the unsaved data it
                    // holds.
                    if (this.stream != null && (creationFlags.HasFlag(ZisRawFileCreationFlags.IsIncrementalReopenMode)
                                                || creationFlags.HasFlag(ZisRawFileCreationFlags.IsReopenMode))
                                            && (mappedFile != null)
                                            && creationFlags.HasFlag(ZisRawFileCreationFlags.UseSystemPagingFile))
                    {
                        // Stream-Aufruf von Reload. Wir müssen einen 2. read-only Stream erzeugen, um aus den aktuellen Daten zu lesen
                        streamToUse = this.stream;
                    }
                    else
                    {
                        // ein bereits vorhandenes Objekt Schließen
                        if (!creationFlags.HasFlag(ZisRawFileCreationFlags.UseSystemPagingFile))
                        {
                            // Without the page file, global and whole-part mapping flags are
                            // dropped, so they never reach the MemoryMappedFile creation mode.
                            creationFlags &= ~ZisRawFileCreationFlags.MapGlobally;
                            creationFlags &= ~ZisRawFileCreationFlags.MapWholeFilePart;
                        }

                        if (mappedFile != null)
                        {
                            mappedFile.Dispose();
                        }

                        // neue mappende Datei anlegen
                        mappedFile = new MemoryMappedFile();

                        if (creationFlags.HasFlag(ZisRawFileCreationFlags.Truncate))
                        {
                            creationMode |= MemoryCreationModes.Truncate;
                        }

                        if (creationFlags.HasFlag(ZisRawFileCreationFlags.ReadOnly))
                        {
                            creationMode |= MemoryCreationModes.OpenExisting;
                        }

                        if (creationFlags.HasFlag(ZisRawFileCreationFlags.UseSystemPagingFile))
                        {
                            // Mapping erzeugen bzw. öffnen mit Übergabe der Datei, um mittels des Original-Django-Handles
                            // systemseitig (Windows) auf die Datei Zugriff zu erlangen
                            creationMode |= MemoryCreationModes.MapGlobally;

                            // The mapping name is derived from the full path so that every process
                            // opening the same file finds the same named section. For example,
                            // C:\data\a.czi becomes C__DATA_A.CZISHM.
                            fileMappingName = fileName.Replace('\\', '_')
                                                        .Replace(':', '_')
                                                        .ToUpperInvariant() + "SHM";

                            this.mappedFile.Create(fileMappingName, this.options.FixedMappingSize, 0, fileName, creationMode);

                            Log.DebugFormat("ZISRAW{1}: Create PageFile-MappedStream {0}", fileName, this.instanceId);

                            if (creationFlags.HasFlag(ZisRawFileCreationFlags.ReadOnly))
                            {
                                // only file access, don't try to write lock/allocate disk space
                                streamToUse = this.mappedFile.CreateReadStreamOfUnknownLength(0, this.options.FixedMappingSize);
                            }
                            else
                            {
                                // create dummy-file to prevent "file not found" exceptions while
                                // checking for existence in all CziReader based applications?!

                                if (!File.Exists(fileName))
                                {
                                    // The stub keeps a file of this name on disk while the data
                                    // lives in the page file. DeleteOnClose removes it again when
                                    // Close disposes the stream.
                                    this.fileMappingStubFile = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.DeleteOnClose);
                                }

                                string pageFileTagFile = GetPageFileTagFileName(fileName);
                                if (!File.Exists(pageFileTagFile))
                                {
                                    try
                                    {
                                        // create a file in working directory to indicate the
                                        // usage of a page file mapping persistent between open attempts
                                        this.fileMappingTagFile = new FileStream(pageFileTagFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.DeleteOnClose);
                                    }
                                    catch (PathTooLongException ex)
                                    {
                                        ex.Data.Add("Path", pageFileTagFile);
                                        throw;
                                    }
                                }

                                streamToUse = this.mappedFile.CreateStream(0, this.options.FixedMappingSize);
                                // This causes Close to dispose the mapping after a short delay on
                                // a background task instead of immediately.
                                this.useTempDelayAfterCloseIfPageFileUsed = true;
                            }
                        }
                    }
                }
                else
                {
                    mappedFile.Adjust();
                    mappingReused = true;
                }

                if (streamToUse == null)
                {
                    // A mapping object kept from the earlier open (incremental reopen) is already
                    // created, so Create must not be called on it again.
                    if (!mappingReused)
                    {
                        // nur dann ein neues Mapping erzeugen, wenn von woanders aus noch
                        // nicht danach gefragt wurde.
                        this.mappedFile.Create(fileMappingName, 0, 0, fileName, creationMode);
                        Log.DebugFormat("ZISRAW{1}: Create MappedStream {0}", fileName, this.instanceId);
                    }

                    if (creationFlags.HasFlag(ZisRawFileCreationFlags.ReadOnly) && creationFlags.HasFlag(ZisRawFileCreationFlags.UseSystemPagingFile))
                    {
                        // only file access, don't try to write lock/allocate disk space
                        streamToUse = this.mappedFile.CreateReadStreamOfUnknownLength(0, this.options.FixedMappingSize);
                    }
                    else
                    {
                        // A length of -1 is passed for the non-page-file stream, in contrast to
                        // the fixed mapping size used with the page file.
                        streamToUse = this.mappedFile.CreateStream(0, -1);
                    }
                }
            }
            else
            {
                FileMode fileMode = FileMode.OpenOrCreate;
                FileAccess fileAccess = FileAccess.ReadWrite;

                if (creationFlags.HasFlag(ZisRawFileCreationFlags.ReadOnly))
                {
                    fileMode = FileMode.Open;
                    fileAccess = FileAccess.Read;
                }

                bool fileExist = File.Exists(fileName);
                if (fileExist && creationFlags.HasFlag(ZisRawFileCreationFlags.Truncate))
                {
                    fileMode = FileMode.Truncate;
                }

                if (creationFlags.HasFlag(ZisRawFileCreationFlags.UseWriteThroughFileMode))
                {
                    streamToUse = new FileStream(
                        fileName,
                        fileMode,
                        fileAccess,
                        FileShare.ReadWrite,
                        40960,
                        FileOptions.WriteThrough);
                }
                else
                {
                    streamToUse = null;

                    bool useUnbufferedBuffer = creationFlags.HasFlag(ZisRawFileCreationFlags.ExperimentalUseUnbufferedRingBufferWriter);
                    
                    if (useUnbufferedBuffer)
                    {
                        streamToUse = UnbufferedRingBufferWriterStream.Create(
                            fileName,
                            fileMode == FileMode.CreateNew,
                            false,
                            options.WriteOutSize,
                            options.RingBufferSize,
                            options.SectorSize);

                        // A null return from the ring-buffer factory is not an error. The code
                        // falls back to a plain FileStream just below.
                        if (streamToUse == null)
                        {
                            Log.Warn("Failed to create an URB writer stream. Falling back to normal FileStream.");
                        }
                    }

                    if (streamToUse == null)
                    {
                        streamToUse = new FileStream(
                            fileName,
                            fileMode,
                            fileAccess,
                            FileShare.ReadWrite);
                    }

                    Log.DebugFormat("ZISRAW{1}: Open FileStream {0}", fileName, instanceId);
                }
            }

            try
            {
                Create(streamToUse, creationFlags, options);
            }
            catch
            {
                Close();
                throw;
            }
        }

        private BinaryData? InternalReadAttachment(string attachmentName)
        {
            AttachmentSegment segment = this.FindAttachmentSegment(attachmentName);
            if (segment != null)
            {
                return this.InternalReadAttachment(segment);
            }

            return null;
        }

        private BinaryData InternalReadAttachment(AttachmentSegment segment)
        {
            var data = new BinaryData();

            lock (this.streamLock)
            {
                segment.ReadDataFromStream(this.stream, data);
            }

            return data;
        }

        private void WriteJpgCompressedBitmapAttachment(BitmapSource bitmap, string attachmentName)
        {
            EnsureWriteAccess();

            var attachment = ZisRawHelpers.CreateJpegCompressedBitmapData(bitmap, attachmentName, 80);
            if (attachment == null)
            {
                return;
            }

            var attachmentSegment = FindAttachmentSegment(attachmentName);

            lock (this.streamLock)
            {
                // An existing Thumbnail or Preview segment is rewritten in place, so no second
                // entry with the same name is created.
                if (attachmentSegment != null)
                {
                    attachmentSegment.WriteDataToStream(this.stream, attachment);

                    isAttachmentDirectoryModified = true;
                }
                else
                {
                    // WriteAttachment takes streamLock again, which is already held here. This
                    // works because C# lock is re-entrant on the same thread.
                    attachmentSegment = new AttachmentSegment();

                    WriteAttachment(attachmentSegment, attachment);
                }
            }
        }

        private BitmapSource? ReadBitmapAttachment(string attachmentName)
        {
            var attachmentSegment = FindAttachmentSegment(attachmentName);
            if (attachmentSegment == null)
            {
                return null;
            }

            var attachmentData = ReadAttachment(attachmentSegment);

            return attachmentData.CreateBitmap();
        }

        private AttachmentSegment? FindAttachmentSegment(string attachmentName)
        {
            lock (attachmentDirectoryLock)
            {
                foreach (var attachmentSegment in attachmentDirectorySegment.Entries)
                {
                    if (attachmentSegment.DirectoryEntry.Name == attachmentName)
                    {
                        // AllocatedSize 0 means only the directory entry is known. The segment
                        // header is then read lazily before first use.
                        if (attachmentSegment.AllocatedSize == 0)
                        {
                            lock (streamLock)
                            {
                                stream.Seek(attachmentSegment.FilePosition, SeekOrigin.Begin);
                                attachmentSegment.ReadHeader(stream);
                            }
                        }

                        return attachmentSegment;
                    }
                }
            }

            return null;
        }

        private void EnsureWriteAccess()
        {
            if (!CanWrite)
            {
                throw new NotSupportedException("No write access");
            }
        }

        private bool IsFlushRequired(bool expandReservedSections)
        {
            if (!CanWrite)
            {
                return false;
            }

            lock (streamLock)
            {
                bool result = (isSubBlockDirectoryModified
                               || isAttachmentDirectoryModified
                               || isHeaderModified);

                // A non-short-circuit & is used on bools here, so both operands are evaluated. The
                // reserved-size check only runs when nothing is marked modified and the caller
                // asked for expansion; Flush passes false, so it never grows the sections.
                if (!result & expandReservedSections)
                {
                    result = (subBlockDirectorySegment.AllocatedSize < this.SubBlockDirectorySegment.MinAllocationSize)
                             || (attachmentDirectorySegment.AllocatedSize < attachmentDirectorySegment.MinAllocationSize)
                             || (metadataSegment.AllocatedSize < metadataSegment.MinAllocationSize);
                }

                return result;
            }
        }

        private void InternalFlush(bool expandReservedSections)
        {
            TimingSection ts = new TimingSection(this, 1, "Flush");

            lock (streamLock)
            {
                // at first, write that a write operation is pending.
                this.fileHeaderSegment.UpdatePending = true;
                this.fileHeaderSegment.WriteToStream(this.stream);

                // make sure that it is written before continue.
                this.stream.Flush();

                if (isSubBlockDirectoryModified)
                {
                    // Incremental writing is only allowed while sub blocks have been appended.
                    // WriteSubBlock and WriteSubBlockData clear this flag, because overwriting an
                    // existing block means the whole directory has to be rewritten.
                    if (this.canWriteSubBlockDirectoryIncrementally)
                    {
                        this.subBlockDirectorySegment.IncrementalWriteToStream(this.stream);
                    }
                    else
                    {
                        this.subBlockDirectorySegment.WriteToStream(this.stream);
                    }

                    // The directory may have moved while being written, so the header must point
                    // at its current position. Otherwise the next Create would seek to a stale
                    // offset.
                    fileHeaderSegment.SubBlockDirectoryPosition = subBlockDirectorySegment.FilePosition;
                    isSubBlockDirectoryModified = false;
                }
                else if (expandReservedSections && this.subBlockDirectorySegment.AllocatedSize < this.SubBlockDirectorySegment.MinAllocationSize)
                {
                    this.subBlockDirectorySegment.WriteToStream(this.stream);
                    fileHeaderSegment.SubBlockDirectoryPosition = subBlockDirectorySegment.FilePosition;
                }

                if (isAttachmentDirectoryModified)
                {
                    this.attachmentDirectorySegment.WriteToStream(this.stream);
                    fileHeaderSegment.AttachmentDirectoryPosition = attachmentDirectorySegment.FilePosition;
                    isAttachmentDirectoryModified = false;
                }
                else if (expandReservedSections && attachmentDirectorySegment.AllocatedSize < attachmentDirectorySegment.MinAllocationSize)
                {
                    this.attachmentDirectorySegment.WriteToStream(this.stream);
                    fileHeaderSegment.AttachmentDirectoryPosition = attachmentDirectorySegment.FilePosition;
                }

                if (expandReservedSections && metadataSegment.AllocatedSize < metadataSegment.MinAllocationSize)
                {
                    this.metadataSegment.WriteToStream(this.stream);
                    fileHeaderSegment.MetadataPosition = metadataSegment.FilePosition;
                }

                // This is the commit point. Only after this second header write do the new
                // directory positions count as consistent.
                this.fileHeaderSegment.UpdatePending = false;
                this.fileHeaderSegment.WriteToStream(this.stream);
                this.isHeaderModified = false;
                this.stream.Flush();
            }

            ts.Stop();
        }

        #region Network access consistency

        /// <summary>
        /// On remote drives retriggers local file buffering. This is required to see the up to date data,
        /// that was written from a different remote PC.
        /// </summary>
        private void EnsureConsistentNetworkAccess()
        {
            // Garantiert die Änderungen einsehbar über das Netzwerk sind.
            if ((this.mappedFile != null) && IsOnRemoteDrive(this.fileName))
            {
                // Disables the local caching of the file so that data written from other PCs becomes visible.
                NativeMethods.DisableLocalBuffering(this.mappedFile.FileHandle.DangerousGetHandle());
            }
        }

        #endregion Network access consistency
    }
}
