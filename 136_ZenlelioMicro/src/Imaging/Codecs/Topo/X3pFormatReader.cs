/*
 * Reads X3P topography files through a native OpenGPS importer obtained from the application's
 * class factory service. Initialize creates the importer and stores the storage item.
 * ReadDescription then loads the whole file from its local path into importInformation, so
 * ReadTopoImageAsFloats only copies rows from memory and depends on ReadDescription having run.
 * Metadata comes from the optional RecordType2 record, and X and Y scale factors are taken
 * straight from the importer's spacing values, with Z fixed at 1.
 */
using Zenlelio.Micro.Imaging.Codecs.Topo;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Native.Interfaces;
using System.Collections.Generic;

namespace Zenlelio.Micro.Imaging.Codecs.Topo
{
   internal class X3pFormatReader : TopoFormatReaderBase
   {
      /// <summary>
      /// Created once in Initialize and used by ReadDescription.
      /// </summary>
      private IOpenGpsExporter gpsExporterImporter;

      /// <summary>
      /// The result of the importer's Read; it holds the dimensions, spacing, metadata and the full
      /// TopoData array used by ReadTopoImageAsFloats.
      /// </summary>
      private OpenGpsImportInformation importInformation;

      public override void Initialize(IStorageItem storageItem)
      {
         ThrowIfInitialized();

         gpsExporterImporter = CreateOpenGpsExporter();

         SetStorageItem(storageItem);
      }

      public override TopoImageDescription ReadDescription()
      {
         ThrowIfNotInitialized();

         // The importer takes a path rather than a stream, so the storage item must resolve to a
         // local file name.
         string path = StorageItem.GetLocalFileNameOrThrowNotSupported(this);

         importInformation = gpsExporterImporter.Read(path);

         SetFileInfoValid();

         // Stays null when RecordType2 is absent, and an empty dictionary is also passed on as
         // null below.
         Dictionary<TopoImageDescription.MetadataItem, object> metadata = null;
         if (importInformation.RecordType2 != null)
         {
            metadata = new Dictionary<TopoImageDescription.MetadataItem, object>();

            if (!string.IsNullOrEmpty(importInformation.RecordType2.Creator))
            {
               metadata.Add(TopoImageDescription.MetadataItem.Author, importInformation.RecordType2.Creator);
            }

            if (importInformation.RecordType2.CalibrationDate != null)
            {
               System.DateTime calibrationDate = importInformation.RecordType2.CalibrationDate.Value;

               metadata.Add(TopoImageDescription.MetadataItem.CalibrationDate, calibrationDate);
            }

            if (importInformation.RecordType2.DateTimeCreation != null)
            {
               System.DateTime timeCreation = importInformation.RecordType2.DateTimeCreation.Value;

               metadata.Add(TopoImageDescription.MetadataItem.CreationDate, timeCreation);
            }

            if (!string.IsNullOrEmpty(importInformation.RecordType2.Comment))
            {
               metadata.Add(TopoImageDescription.MetadataItem.Comment, importInformation.RecordType2.Comment);
            }
         }

         return new TopoImageDescription()
         {
            Height = importInformation.Height,
            Width = importInformation.Width,

            MetaData = (metadata != null) && (metadata.Count > 0) ? metadata : null,

            XscaleFactor = importInformation.SpacingX,
            YscaleFactor = importInformation.SpacingY,
            ZscaleFactor = 1,
         };
      }

      public override void ReadTopoImageAsFloats(float[] destArray, int strideInElements)
      {
         ThrowIfFileInfoNotPresent();

         for (int lineIndex = 0; lineIndex < importInformation.Height; lineIndex++)
         {
            System.Array.Copy(importInformation.TopoData, importInformation.Width * lineIndex, destArray, strideInElements * lineIndex, importInformation.Width);
         }
      }

      /// <summary>
      /// Throws ApplicationException if either the class factory service or the exporter it creates
      /// is unavailable.
      /// </summary>
      private static IOpenGpsExporter CreateOpenGpsExporter()
      {
         var classFactoryService = ApplicationServiceProvider.Instance.TryGetService<IClassFactoryService>();
         if (classFactoryService == null)
         {
            throw new System.ApplicationException("Could not create class-factor for creating OpenGPSExporter.");
         }

         var openGpsExporter = classFactoryService.CreateOpenGpsExporter();
         if (openGpsExporter == null)
         {
            throw new System.ApplicationException("Could not create OpenGPSExporter.");
         }

         return openGpsExporter;
      }
   }
}
