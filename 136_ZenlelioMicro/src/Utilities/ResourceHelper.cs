/*
 * Loads images from embedded assembly resources or from arbitrary streams into either a WPF
 * BitmapSource or an ImageDocument. Resource lookups go through TryGetResourceStream, which
 * matches by name suffix. The resource variants throw FileNotFoundException when nothing matches
 * and dispose the stream after decoding. Decoding always loads the data fully first, which lets
 * the stream be disposed as soon as the factory returns. Input whose name ends in czi is parsed as
 * a sub-block file with metadata and attachments, and anything else goes through a WPF decoder.
 */
namespace Zenlelio.Micro.Utilities
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using Zenlelio.Micro.Imaging;
    using Zenlelio.Micro.Imaging.Codecs;

    public static class ResourceHelper
    {
        public static BitmapSource CreateBitmapFromResourceStream(Assembly assembly, string name)
        {
            var stream = TryGetResourceStream(assembly, name);

            if (stream is null)
            {
                throw new FileNotFoundException(name);
            }

            using (stream)
            {
                // Disposing the stream right after this returns works only because
                // CreateBitmapFromStream decodes eagerly with OnLoad caching.
                return CreateBitmapFromStream(stream);
            }
        }

        public static BitmapSource CreateBitmapFromStream(Stream stream)
        {
            var bitmapImage = new BitmapImage();

            bitmapImage.BeginInit();
            // OnLoad makes EndInit decode the whole image into memory, so the returned bitmap no
            // longer depends on the stream; the options must be set between BeginInit and EndInit.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = stream;
            bitmapImage.EndInit();

            return bitmapImage;
        }

        public static ImageDocument CreateCziImageDocumentFromStream(Stream stream)
        {
            var document = new ImageDocument();
            var rawFile = new ZisRawFile();

            rawFile.Create(stream, ZisRawFileCreationFlags.ReadOnly,
                new ZisRawFileSetOptions(4 * 1024 * 1024, 16 * 1024 * 1024, 0, 0, 0, 100_000_000, 0));

            var sbhs = rawFile.GetSubBlockHandles();

            // Sub-blocks are added in the order of the returned handles, each with its header
            // initialised before its pixels are read.
            for (var i = 0; i < sbhs.Length; i++)
            {
                var sb = new ImageSubBlock();
                rawFile.InitializeSubBlock(sbhs[i], sb);
                rawFile.ReadSubBlockPixels(sbhs[i], sb, null, false);

                document.SubBlocks.Add(sb);
            }

            var metadataXml = rawFile.ReadMetadata();

            // A null metadata string, or one of five characters or fewer, is skipped and leaves
            // the document metadata untouched.
            if (metadataXml != null && metadataXml.Length > 5)
            {
                var storage = XStorage.Parse(metadataXml);
                var elements = storage.GetElements((string)null);

                if (elements.Length != 0)
                {
                    var metadataRoot = elements[0];

                    // When the parsed storage itself has a DisplaySetting element, the whole
                    // storage is loaded instead of its first element.
                    if (storage.HasElement("DisplaySetting"))
                    {
                        metadataRoot = storage;
                    }

                    document.Metadata.LoadFromXml(metadataRoot);
                }
            }

            var attachmentHandles = rawFile.GetAttachmentHandles();

            for (var i = 0; i < attachmentHandles.Length; i++)
            {
                var attachment = rawFile.ReadAttachment(attachmentHandles[i]);
                document.Attachments.Add(attachment);
            }

            // Runs after every sub-block has been added so the bounds cover all of them.
            document.RecalculateBounds();

            return document;
        }

        public static ImageDocument CreateImageDocumentFromResourceStream(Assembly assembly, string name)
        {
            var stream = TryGetResourceStream(assembly, name);

            if (stream is null)
            {
                throw new FileNotFoundException(name);
            }

            using (stream)
            {
                return CreateImageDocumentFromStream(stream, name);
            }
        }

        public static ImageDocument CreateImageDocumentFromStream(Stream stream, string imageFileName)
        {
            if (stream is null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The file name's ending alone chooses the format, case-insensitively; imageFileName
            // must be non-null because only stream is checked.
            if (imageFileName.EndsWith("czi", StringComparison.InvariantCultureIgnoreCase))
            { 
                return CreateCziImageDocumentFromStream(stream);
            }

            var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            // Only the first frame of a multi-frame image is used.
            var bitmapSource = (BitmapSource)decoder.Frames[0];

            var image = new ImageDocument();
            image.InitializeFromBitmapSource(bitmapSource);

            return image;
        }

        public static Uri GetResourceUri(Assembly assembly, string key)
        {
            var name = assembly.GetName().Name;
            // For an assembly named Viewer and key icons/open.png this gives
            // Viewer;component/Resources/icons/open.png.
            var uriString = string.Format(
                CultureInfo.InvariantCulture,
                "{0};component/Resources/{1}",
                name,
                key);

            return new Uri(uriString, UriKind.RelativeOrAbsolute);
        }

        public static Stream? TryGetResourceStream(Assembly assembly, string name)
        {
            var resourceNames = assembly.GetManifestResourceNames();
            // Matching is case-insensitive on the end of the full manifest name, so open.png finds
            // Viewer.Resources.open.png. When several names match, the first in manifest order
            // wins, and no match gives null.
            var resourceName = resourceNames.FirstOrDefault(n => n.EndsWith(name, StringComparison.InvariantCultureIgnoreCase));

            return resourceName is null ? null : assembly.GetManifestResourceStream(resourceName);
        }
    }
}
