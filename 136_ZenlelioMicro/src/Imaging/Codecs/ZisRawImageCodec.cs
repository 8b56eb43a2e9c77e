using System;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Imaging.Properties;
using Zenlelio.Micro.Storage;

namespace Zenlelio.Micro.Imaging.Codecs;

/// <summary>
/// Opens and saves CZI files (the ZISRAW container) for image documents through ZisRawFile: the
/// sub-blocks with their pixels, the attachments and the XML metadata are read when the file is
/// opened; saving writes them all to a new file.
/// </summary>
internal class ZisRawImageCodec : ImageCodec
{
    [UsedImplicitly]
    public static void AddFileTypeInfos(IFileTypeInfoPoolService fileTypeInfoPoolService)
    {
        fileTypeInfoPoolService.AddInfo(new FileTypeInfo("czi", "Carl Zenlelio Image", typeof(ImageDocument),
            FileTypeGroups.Images, FileTypeUsage.Open | FileTypeUsage.Save, typeof(ZisRawImageCodec)));
    }

    protected override void OpenCore(IStorageItem storageItem, ImageOpeningOptions options)
    {
        ImageDocument document = GetImageDocument();
        document.SubBlocks.Clear();

        using (var stream = storageItem.OpenStream(StreamOpenMode.Read))
        using (var rawFile = new ZisRawFile())
        {
            rawFile.Create(stream, ZisRawFileCreationFlags.ReadOnly, new ZisRawFileSetOptions());

            foreach (var handle in rawFile.GetSubBlockHandles())
            {
                var subBlock = new ImageSubBlock();
                rawFile.InitializeSubBlock(handle, subBlock);
                rawFile.ReadSubBlockPixels(handle, subBlock, null, false);
                document.SubBlocks.Add(subBlock);
            }

            var metadataXml = rawFile.ReadMetadata();
            if (metadataXml != null && metadataXml.Length > 5)
            {
                var storage = XStorage.Parse(metadataXml);
                var elements = storage.GetElements((string)null);
                if (elements.Length != 0)
                {
                    // A file whose root holds the display setting keeps its metadata at the root.
                    var metadataRoot = storage.HasElement("DisplaySetting") ? storage : elements[0];
                    document.Metadata.LoadFromXml(metadataRoot);
                }
            }

            foreach (var handle in rawFile.GetAttachmentHandles())
            {
                document.Attachments.Add(rawFile.ReadAttachment(handle));
            }
        }

        document.RecalculateBounds();
        OnOpened(options);
    }

    protected override void SaveCore(IStorageItem storageItem, ImageSavingOptions options)
    {
        ImageDocument document = GetImageDocument();
        ZisRawCompression compression = GetCompression(options.CompressionMethod);

        using var rawFile = new ZisRawFile();
        rawFile.Create(storageItem, ZisRawFileCreationFlags.Truncate, new ZisRawFileSetOptions());
        foreach (var subBlock in document.SubBlocks)
        {
            rawFile.AppendSubBlock(subBlock, 0, compression, false, options.Quality);
        }
        foreach (var attachment in document.Attachments)
        {
            rawFile.WriteAttachment(attachment);
        }
        rawFile.WriteMetadata(document.Metadata);
        rawFile.Flush();
        rawFile.Close();
    }

    /// <summary>The compression names of the saving options; none or an empty one saves uncompressed.</summary>
    private static ZisRawCompression GetCompression(string compressionMethod) => compressionMethod switch
    {
        null or "" or "Uncompressed" => ZisRawCompression.Uncompressed,
        "Jpg" => ZisRawCompression.JpgFile,
        "JpgXr" => ZisRawCompression.JpegXrFile,
        "Zstd0" => ZisRawCompression.Zstd0,
        "Zstd1" => ZisRawCompression.Zstd1,
        _ => throw new ArgumentException($"Unknown compression method: {compressionMethod}", nameof(compressionMethod)),
    };

    protected override void InitializeSubBlockDataCore(ImageSubBlock subBlock, object codecParameters, object decoderData)
    {
    }

    protected override void InitializeSubBlockMetadataCore(ImageSubBlock subBlock, object codecParameters)
    {
    }

    protected override void DisposeCore(bool disposing)
    {
    }
}
