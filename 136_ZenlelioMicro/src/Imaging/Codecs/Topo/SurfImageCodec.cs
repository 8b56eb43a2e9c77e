/*
 * Registers the sur extension for image documents and opens SURF files through SurfFormatReader in
 * the order its checks require: Initialize, then ReadDescription, then one pixel read. RGB image
 * objects become three bytes per pixel passed to InitializeTopoDocumentBGR24, and every other
 * object type is read as one float height per pixel.
 */
using System;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Imaging.Codecs.Topo
{
   internal class SurfImageCodec : TopoImageCodecBase
   {
      internal static void AddFileTypeInfos(IFileTypeInfoPoolService fileTypeInfoPoolService)
      {
         fileTypeInfoPoolService.AddInfo(new FileTypeInfo("sur", "SURF Files", typeof(ImageDocument), FileTypeGroups.Images, FileTypeUsage.ExtensionSpecific, typeof(SurfImageCodec)));
      }

      protected override void OpenCore(IStorageItem storageItem, ImageOpeningOptions options)
      {
         SurfFormatReader formatReader = new SurfFormatReader();
         formatReader.Initialize(storageItem);

         TopoFormatReaderBase.TopoImageDescription descr = formatReader.ReadDescription();

         // This buffer size matches the three-bytes-per-point bound that the reader's header check
         // keeps within int range.
         if (formatReader.SurfFileType == SurfFormatReader.ObjectType.RGB_image)
         {
            byte[] pixels = new byte[descr.Width * descr.Height * 3];
            formatReader.ReadTopoImageAsRGB24(pixels);
            InitializeTopoDocumentBGR24(descr, pixels);
         }
         else
         {
            // Passing Width as the stride packs the rows back to back with no gaps.
            var pixels = new float[descr.Width * descr.Height];
            formatReader.ReadTopoImageAsFloats(pixels, descr.Width);
            InitializeTopoDocument(descr, pixels, true, true);
         }
      }

      protected override void SaveCore(IStorageItem storageItem, ImageSavingOptions options)
      {
         throw new NotImplementedException();
      }

      protected override void InitializeSubBlockDataCore(ImageSubBlock subBlock, object codecParameters, object decoderData)
      {
         throw new NotImplementedException();
      }

      protected override void InitializeSubBlockMetadataCore(ImageSubBlock subBlock, object codecParameters)
      {
         throw new NotImplementedException();
      }

      protected override void DisposeCore(bool disposing)
      {
      }
   }
}
