using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Document
{
    /// <summary>
    /// The groups file types are shown under in file dialogs.
    /// </summary>
    public static class FileTypeGroups
    {
        public const string Images = "Image files";
    }

    [Flags]
    public enum FileTypeUsage
    {
        None = 0,
        Open = 1,
        Save = 2,
        CanOpen = Open,
        CanBeOpened = Open,
        OwnWrite = 4,
        OnlyImport = 8 | Open,
        Exchange = 16 | Open | Save,
        Linked = 32,
        ExtensionSpecific = 64 | Open,
        QuickAccess = 128 | Open,
        Picture = 256 | Open,
        ForDocuments = 512 | Open | Save,
        ImageFile = 1024,
        IsDataFile = 2048,
    }

    /// <summary>
    /// A file type: its extensions, the document type that holds it and the codec that reads it.
    /// </summary>
    public class FileTypeInfo
    {
        public FileTypeInfo(string extensions, string description, Type documentType, string group, FileTypeUsage usage, Type codecType)
        {
            Extensions = (extensions ?? string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Trim().TrimStart('*').TrimStart('.'))
                .ToArray();
            Description = description;
            DocumentType = documentType;
            Group = group;
            Usage = usage;
            CodecType = codecType;
        }

        /// <summary>The extensions without dot, such as "czi" or "ome.tif".</summary>
        public IReadOnlyList<string> Extensions { get; }

        public string Description { get; }

        public Type DocumentType { get; }

        public string Group { get; }

        public FileTypeUsage Usage { get; }

        public Type CodecType { get; }

        /// <summary>The length of the longest extension the file name ends with, or -1.</summary>
        internal int MatchLength(string fileName)
        {
            int best = -1;
            foreach (string extension in Extensions)
            {
                if (fileName.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase) && extension.Length > best)
                {
                    best = extension.Length;
                }
            }

            return best;
        }
    }

    /// <summary>
    /// The file types known to the application.
    /// </summary>
    public interface IFileTypeInfoPoolService : Zenlelio.Micro.Interfaces.IService
    {
        void AddInfo(FileTypeInfo fileTypeInfo);

        /// <summary>The file type of a file name (by its longest matching extension), or null.</summary>
        FileTypeInfo GetInfo(string fileName);

        IEnumerable<FileTypeInfo> Infos { get; }
    }

    /// <summary>
    /// A type that registers its file types.
    /// </summary>
    public interface IRegisterFileTypeInfos
    {
        void RegisterFileTypeInfos(IFileTypeInfoPoolService fileTypeInfoPoolService);
    }

    public class FileTypeInfoPool : IFileTypeInfoPoolService
    {
        private readonly List<FileTypeInfo> infos = new List<FileTypeInfo>();

        public IEnumerable<FileTypeInfo> Infos => infos;

        public void AddInfo(FileTypeInfo fileTypeInfo)
        {
            infos.Add(fileTypeInfo);
        }

        public FileTypeInfo GetInfo(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            FileTypeInfo found = null;
            int foundLength = -1;
            foreach (FileTypeInfo info in infos)
            {
                int length = info.MatchLength(fileName);
                if (length > foundLength)
                {
                    found = info;
                    foundLength = length;
                }
            }

            return found;
        }
    }
}
