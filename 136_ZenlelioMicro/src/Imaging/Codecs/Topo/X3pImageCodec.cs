/*
 * Registers the x3p extension for image documents and opens X3P files with X3pFormatReader:
 * Initialize, then ReadDescription, then a float read into a packed array that
 * InitializeTopoDocument turns into the image document.
 */
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Imaging.Codecs.Topo
{
   internal class X3pImageCodec : TopoImageCodecBase
   {
      internal static void AddFileTypeInfos(IFileTypeInfoPoolService fileTypeInfoPoolService)
      {
         fileTypeInfoPoolService.AddInfo(new FileTypeInfo("x3p", "X3P Files", typeof(ImageDocument), FileTypeGroups.Images, FileTypeUsage.ExtensionSpecific, typeof(X3pImageCodec)));
      }

      protected override void OpenCore(IStorageItem storageItem, ImageOpeningOptions options)
      {
         X3pFormatReader formatReader = new X3pFormatReader();
         formatReader.Initialize(storageItem);
         var descr = formatReader.ReadDescription();

         // One float per pixel, with the stride set to Width so that rows sit back to back.
         var pixels = new float[descr.Width * descr.Height];
         formatReader.ReadTopoImageAsFloats(pixels, descr.Width);

         InitializeTopoDocument(descr, pixels, true, true);
      }

      protected override void SaveCore(IStorageItem storageItem, ImageSavingOptions options)
      {
         throw new System.NotImplementedException();
      }

      protected override void InitializeSubBlockDataCore(ImageSubBlock subBlock, object codecParameters, object decoderData)
      {
         throw new System.NotImplementedException();
      }

      protected override void InitializeSubBlockMetadataCore(ImageSubBlock subBlock, object codecParameters)
      {
         throw new System.NotImplementedException();
      }

      protected override void DisposeCore(bool disposing)
      {
      }
   }
}
