using Zenlelio.Micro.Document;
using Zenlelio.Micro.Imaging.Codecs;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// How an image document is opened.
    /// </summary>
    public class ImageOpeningOptions
    {
        /// <summary>The codec to read with; null picks the codec registered for the extension.</summary>
        public ImageCodec Codec { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsLoadOnDemand { get; set; }

        public bool IsConcurrentMode { get; set; }

        public bool UseFileMapping { get; set; }

        public bool UseSystemPagingFile { get; set; }

        public bool UseSharedPixelAccess { get; set; }

        public bool IsReopenMode { get; set; }

        public bool IsIncrementalReopenMode { get; set; }

        public bool IsIncrementalReopenUpdatingMetadataXml { get; set; }

        public bool IsAutoUpdateBoundsLocked { get; set; }

        public bool IsAlignXYLocked { get; set; }

        public bool KeepBoundsOrigin { get; set; }

        public bool IsUpdateDisplaySettingLocked { get; set; }

        public bool EnableFileWatcher { get; set; }

        public bool UseAdditionalPreviewFile { get; set; }

        public bool DisableFileNameParsing { get; set; }

        /// <summary>Reopens the document when its file changes on disk.</summary>
        public bool EnableAutoReopen { get; set; }
    }

    /// <summary>
    /// How an image document is saved.
    /// </summary>
    public class ImageSavingOptions : DocumentSavingOptions
    {
        /// <summary>The codec to write with; null picks the codec registered for the extension.</summary>
        public ImageCodec Codec { get; set; }

        /// <summary>The extension (with dot) that selects the format; null takes the target's.</summary>
        public string FileExtension { get; set; }

        /// <summary>The compression by name, such as "Uncompressed", "JpgXr" or "Zstd1".</summary>
        public string CompressionMethod { get; set; }

        /// <summary>Quality 0..100 of lossy compressions; 100 is lossless.</summary>
        public int Quality { get; set; } = 100;

        /// <summary>Whether sub-blocks are written as they are stored or with <see cref="CompressionMethod"/>.</summary>
        public SaveCompressionMode CompressionMode { get; set; }

        public bool AddXmlMetadata { get; set; }

        public bool TrySaveInplace { get; set; }

        public bool UpdateMetadataOnly { get; set; }

        public bool AppendNewSubBlocksOnly { get; set; }

        public bool BurnInAnnotations { get; set; }

        public bool ApplyDisplayMappings { get; set; }
    }
}
