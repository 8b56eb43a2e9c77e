/*
 * Registers the "sdf" extension as an image file type handled by this codec, and opens such files
 * as topography documents. OpenCore drives SdfFormatReader in its required order (Initialize,
 * ReadDescription, then ReadTopoImageAsFloats) and hands the description and float heights to
 * InitializeTopoDocument.
 */
using System;
using Zenlelio.Micro;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Imaging.Codecs.Topo
{
    internal class SdfImageCodec : TopoImageCodecBase
    {
        internal static void AddFileTypeInfos(IFileTypeInfoPoolService fileTypeInfoPoolService)
        {
            fileTypeInfoPoolService.AddInfo(new FileTypeInfo("sdf", "SDF Files", typeof(ImageDocument), FileTypeGroups.Images, FileTypeUsage.QuickAccess, typeof(SdfImageCodec)));
        }

        #region TopoImageCodecBase methods
        protected override void OpenCore(IStorageItem storageItem, ImageOpeningOptions options)
        {
            var reader = new SdfFormatReader();

            reader.Initialize(storageItem);


            var desc = reader.ReadDescription();
            // With a stride equal to Width the rows sit back to back: 640 x 480 points fill 307200
            // floats, and the first profile in the file lands in the last row.
            var data = new float[desc.Width * desc.Height];

            reader.ReadTopoImageAsFloats(data, desc.Width);

            InitializeTopoDocument(desc, data, true, true);
        }

        protected override void InitializeSubBlockDataCore(ImageSubBlock subBlock, object codecParameters, object decoderData)
        {
        }

        protected override void InitializeSubBlockMetadataCore(ImageSubBlock subBlock, object codecParameters)
        {
        }
        #endregion TopoImageCodecBase methods

        #region CodecBase methods
        protected override void SaveCore(IStorageItem storageItem, ImageSavingOptions options)
        {
            throw new NotImplementedException("SaveCore");
        }

        protected override void DisposeCore(bool disposing)
        {
        }
        #endregion CodecBase methods
    }
}
