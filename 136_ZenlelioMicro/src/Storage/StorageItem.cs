using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zenlelio.Micro
{
    /// <summary>
    /// A named place in a storage: a file or a folder.
    /// </summary>
    public interface IStorageComponent
    {
        /// <summary>The name with extension, without the container part.</summary>
        string Name { get; }

        /// <summary>The container holding this component (the folder of a file).</summary>
        IStorageContainer Container { get; }

        /// <summary>The full address of the component.</summary>
        string UriString { get; }

        /// <summary>The address as shown to the user.</summary>
        string UserFriendlyUriString { get; }
    }

    /// <summary>
    /// A container of storage items, such as a folder.
    /// </summary>
    public interface IStorageContainer : IStorageComponent
    {
        IStorageItem GetItem(string name);

        IEnumerable<IStorageItem> GetItems();
    }

    /// <summary>
    /// A storage item a document is opened from and saved to.
    /// </summary>
    public interface IStorageItem : IStorageComponent
    {
        /// <summary>The extension with the leading dot, or an empty string.</summary>
        string Extension { get; }

        /// <summary>The local file path, or null when the item is not a local file.</summary>
        string LocalFileName { get; }

        /// <summary>The size of the item in bytes; 0 when it does not exist.</summary>
        long Length { get; }

        Stream OpenStream(Storage.StreamOpenMode mode);

        bool Exists();

        void Delete();

        /// <summary>Deletes the item so it can be restored (recycle bin); false when that is not possible.</summary>
        bool TryDeleteRestorable();
    }

    public static class StorageItemExtensions
    {
        /// <summary>Moves the file of the item onto the target item; both must be local files.</summary>
        public static void Move(this IStorageItem storageItem, IStorageItem target)
        {
            string source = storageItem.GetLocalFileNameOrThrowNotSupported(storageItem);
            string destination = target.GetLocalFileNameOrThrowNotSupported(target);
            if (File.Exists(destination))
            {
                File.Delete(destination);
            }

            File.Move(source, destination);
        }

        public static bool HasExtension(this IStorageItem storageItem, string extension)
        {
            if (storageItem == null || string.IsNullOrEmpty(extension))
            {
                return false;
            }

            if (!extension.StartsWith(".", StringComparison.Ordinal))
            {
                extension = "." + extension;
            }

            return string.Equals(storageItem.Extension, extension, StringComparison.OrdinalIgnoreCase);
        }

        public static string GetNameWithoutExtension(this IStorageItem storageItem)
        {
            return Path.GetFileNameWithoutExtension(storageItem.Name);
        }

        /// <summary>
        /// The local file path of the item; the caller named in the message needs a local file.
        /// </summary>
        public static string GetLocalFileNameOrThrowNotSupported(this IStorageItem storageItem, object caller)
        {
            string localFileName = storageItem?.LocalFileName;
            if (string.IsNullOrEmpty(localFileName))
            {
                throw new NotSupportedException(string.Format("{0} supports local files only, not '{1}'.", caller?.GetType().Name, storageItem?.UriString));
            }

            return localFileName;
        }
    }
}

namespace Zenlelio.Micro.Storage
{
    public enum StreamOpenMode
    {
        /// <summary>Read an existing item; others may read too.</summary>
        Read,
        /// <summary>Read an existing item that another may still be writing.</summary>
        ReadWhileWriting,
        /// <summary>Create or truncate the item and write it.</summary>
        Write,
        /// <summary>Create a new item; fails when it exists.</summary>
        Create,
        /// <summary>Open or create the item for reading and writing.</summary>
        ReadWrite,
    }

    /// <summary>
    /// A file of the local file system.
    /// </summary>
    public class FileStorageItem : IStorageItem, IEquatable<FileStorageItem>
    {
        private readonly string fileName;

        public FileStorageItem(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            this.fileName = Path.GetFullPath(fileName);
        }

        public string Name => Path.GetFileName(fileName);

        public string Extension => Path.GetExtension(fileName);

        public string LocalFileName => fileName;

        public long Length => File.Exists(fileName) ? new FileInfo(fileName).Length : 0;

        public IStorageContainer Container => new FolderStorageContainer(Path.GetDirectoryName(fileName));

        // A local file's uri string is its path: ResolveUri and ZisRawFile.Create take it as a file name.
        public string UriString => fileName;

        public string UserFriendlyUriString => fileName;

        public Stream OpenStream(StreamOpenMode mode)
        {
            switch (mode)
            {
                case StreamOpenMode.Read:
                    return new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                case StreamOpenMode.ReadWhileWriting:
                    return new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                case StreamOpenMode.Write:
                    return new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                case StreamOpenMode.Create:
                    return new FileStream(fileName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read);
                case StreamOpenMode.ReadWrite:
                    return new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }

        public bool Exists() => File.Exists(fileName);

        public void Delete() => File.Delete(fileName);

        public bool TryDeleteRestorable()
        {
            // The local file system has no recycle bin reachable from here.
            return false;
        }

        public bool Equals(FileStorageItem other) => other != null && string.Equals(fileName, other.fileName, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as FileStorageItem);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(fileName);

        public override string ToString() => fileName;
    }

    /// <summary>
    /// A folder of the local file system.
    /// </summary>
    public class FolderStorageContainer : IStorageContainer
    {
        private readonly string path;

        public FolderStorageContainer(string path)
        {
            this.path = Path.GetFullPath(path);
        }

        public string Name => Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));

        public IStorageContainer Container
        {
            get
            {
                string parent = Path.GetDirectoryName(path.TrimEnd(Path.DirectorySeparatorChar));
                return parent == null ? null : new FolderStorageContainer(parent);
            }
        }

        public string UriString => new Uri(path).AbsoluteUri;

        public string UserFriendlyUriString => path;

        public IStorageItem GetItem(string name) => new FileStorageItem(Path.Combine(path, name));

        public IEnumerable<IStorageItem> GetItems()
        {
            if (!Directory.Exists(path))
            {
                return Enumerable.Empty<IStorageItem>();
            }

            return Directory.EnumerateFiles(path).Select(f => (IStorageItem)new FileStorageItem(f));
        }

        public override string ToString() => path;
    }
}
