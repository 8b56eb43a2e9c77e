/*
 * Writes exported image data into a CZI file through the ZisRawFile API. Setup must run first: it
 * maps the export pixel type, fills a metadata store with dimensions, scaling, channel display
 * settings and start time, creates the file named by FileName, and writes the metadata and, when
 * there are time points, a timestamp attachment. Each WriteChannelData call then appends one
 * uncompressed sub-block for a single T, Z and C, with an M index counted per plane so that
 * repeated tiles stay distinct. Dispose closes the file handle, and ValidateRegion warns when one
 * plane across all channels would exceed 2 GiB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using calnera.browser.gradients;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Czi;
using calnera.objectstore.features;
using Zenlelio.Micro;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.Codecs;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Storage;
using ImageDimension = Zenlelio.Micro.Imaging.ImageDimension;
using PixelType = Zenlelio.Micro.Imaging.PixelType;

namespace calnera.ImageExport
{
    [ExcludeFromCodeCoverage]
    public class CziExportTarget : BasicExportTarget
    {
        //Pixel type as required by CZI format
        PixelType m_pixelType = PixelType.Gray8;

        //Bytes per pixel according to pixel type
        int m_bytesPerPixel;
        //Handle of Zenlelio CZI-compatible file
        ZisRawFile m_zenlelioFileHandle;

        //Keep track of the sub-blocks already written per plane
        //to make sure each plane has a unique CZI M
        //index even if tiles are written in different order
        readonly Dictionary<(int, int, int), int> m_tileWritesPerPlane = new();

        public override void Setup(IImage5D source, Region sourceRegion, TargetDescription targetDescription, IEnumerable<ExportMapping> mappings)
        {
            // This must come before AddChannelSettings, because SetChannelLowHighValues takes its
            // bit depth from m_bytesPerPixel; UInt32 and unknown types throw here, before any file
            // is created.
            m_pixelType = GetPixelType(targetDescription.PixelType);
            m_bytesPerPixel = PixelHelper.GetBytesPerPixel(m_pixelType);

            var metadata = new ImageMetadataStore();
            metadata.DisplaySetting.Channels.SetSize(targetDescription.SizeC);

            //Set pixel type
            metadata.Information.Image.Dimensions.Channels.SetSize(targetDescription.SizeC);
            metadata.Information.Image.PixelType = m_pixelType;

            //Set application and document metadata
            metadata.Information.Application.Name = Browser.Product.GetApplicationName();
            metadata.Information.Application.Version = "4.6.0";
            metadata.Information.Document.CreationDate = DateTime.UtcNow;

            //Prepare subblock for time stamps
            BinaryData timeStampsBinary = null;

            // The first T of the source region is the time origin for the written timestamps.
            int firstT = sourceRegion.T1;

            if (source != null)
            {
                //Set T offset. CZI requires times to start at 0, so we add that if necessary
                var timeOffset = source.GetTime(firstT);
                var dimT = metadata.Information.Image.Dimensions.T;

                // The start time moves forward by the time of the first exported T, so a region
                // starting at a T that lies 12 s into the series gets a start time 12 s later.
                dimT.StartTime = source.GetStartTime() + timeOffset;

                //If region was defined per calnera5D objects we use the provided mappings
                //otherwise we use the source region to determine affected time planes
                double[] timeStampSeconds = mappings != null
                    ? GetTimestamps(source, mappings)
                    : GetTimestamps(source, timeOffset, firstT, targetDescription.SizeT);

                // Mappings with no entries give an empty array, and then no attachment is written;
                // only the first binary item of the collection is kept.
                if (timeStampSeconds.Length > 0)
                {
                    var bd = new BinaryDataCollection();
                    dimT.SetTimestampsAsBinaryList(bd, timeStampSeconds);
                    timeStampsBinary = bd.FirstOrDefault();
                }
            }

            SetDimensionSizes(metadata.Information.Image, targetDescription);
            SetScaling(metadata, targetDescription);
            AddChannelSettings(metadata, targetDescription);

            // One option is twice the length of the serialized metadata XML, so this has to follow
            // SetDimensionSizes, SetScaling and AddChannelSettings, which all add to that
            // metadata.
            var filehandleOptions = new ZisRawFileSetOptions(4 * 1024 * 1024, 16 * 1024 * 1024, 50000, 500, 2 * MetadataXml(metadata).Length, 100000000, 0);

            var storageItem = new FileStorageItem(FileName);
            m_zenlelioFileHandle = new ZisRawFile();
            //Always create as ome.czi in order to permit windowless segment export
            m_zenlelioFileHandle.Create(storageItem, ZisRawFileCreationFlags.Truncate, filehandleOptions);
            // The metadata is written before the attachment and before any sub-block is appended
            // by WriteChannelData.
            m_zenlelioFileHandle.WriteMetadata(metadata);

            if (timeStampsBinary != null)
            {
                m_zenlelioFileHandle.WriteAttachment(timeStampsBinary);
            }
        }

        private void SetDimensionSizes(InformationImageMetadata imageInformation, TargetDescription targetDescription)
        {
            imageInformation.SizeX = targetDescription.Bounds.Width;
            imageInformation.SizeY = targetDescription.Bounds.Height;
            imageInformation.SizeZ = targetDescription.SizeZ;
            imageInformation.SizeC = targetDescription.SizeC;
            imageInformation.SizeT = targetDescription.SizeT;
        }

        private void SetScaling(ImageMetadataStore metadata, TargetDescription targetDescription)
        {
            var microScaling = new Scaling();
            // Each pixel size is divided by one million before it is stored, so 0.5 becomes 5e-7.
            var scalingX = new DistanceUnitItem(targetDescription.PixelSize.X / 1000000.0);
            var scalingY = new DistanceUnitItem(targetDescription.PixelSize.Y / 1000000.0);
            var scalingZ = new DistanceUnitItem(targetDescription.PixelSize.Z / 1000000.0);
            microScaling[ImageDimension.X] = scalingX;
            microScaling[ImageDimension.Y] = scalingY;
            microScaling[ImageDimension.Z] = scalingZ;
            metadata.Scaling = microScaling;
        }

        private void AddChannelSettings(ImageMetadataStore metadata, TargetDescription targetDescription)
        {
            // ChannelSettings is read by index up to SizeC, so it must hold at least SizeC
            // entries.
            for (int channel = 0; channel < targetDescription.SizeC; channel++)
            {
                var channelSettings = targetDescription.ChannelSettings[channel];
                // The Id joins the index and the name, so channels with equal names still get
                // distinct Ids; the gamma is stored as its reciprocal, so 2.0 becomes 0.5.
                var zenlelioSettings = new ChannelSetting()
                {
                    Id = $"Chan_{channel}_{channelSettings.Name}",
                    Name = channelSettings.Name,
                    Gamma = 1.0 / channelSettings.Gamma,
                    IsSplineMode = channelSettings.UseGradationCurve,
                };
                zenlelioSettings.ApplyGradient(channelSettings.Gradient);
                zenlelioSettings.ApplyGradationCurve(channelSettings.GradationCurvePoints);
                SetChannelLowHighValues(targetDescription.PixelType, zenlelioSettings, channelSettings);
                metadata.DisplaySetting.Channels[channel] = zenlelioSettings;
                // The dimension entry reuses the display setting's Id and pixel type, which links
                // the two records for the same channel.
                var dimChannel = new DimensionChannelMetadata()
                {
                    Id = zenlelioSettings.Id,
                    PixelType = zenlelioSettings.PixelType,
                };
                metadata.Information.Image.Dimensions.Channels[channel] = dimChannel;
            }
        }

        private void SetChannelLowHighValues(ExportPixelType pixelType, ChannelSetting zenlelioSettings, calnera.ImageAbstraction.ChannelSettings calneraSettings)
        {
            // The bit depth is bytes per pixel times 8, so Gray16 gives 16; float data puts its
            // range into the fixed float min and max and turns them on, while integer data uses
            // the low and high values.
            zenlelioSettings.InitializeRange(m_bytesPerPixel * 8, m_pixelType, "");
            if (pixelType == ExportPixelType.Float32)
            {
                zenlelioSettings.FixFloatImageMaxValue = calneraSettings.RangeMax;
                zenlelioSettings.FixFloatImageMinValue = calneraSettings.RangeMin;
                zenlelioSettings.UseFixFloatImageMinMaxValues = true;
            }
            else
            {
                zenlelioSettings.HighValue = calneraSettings.RangeMax;
                zenlelioSettings.LowValue = calneraSettings.RangeMin;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The null check lets Dispose run even if Setup never created a file; the base call
            // then marks the target disposed so a second Dispose does nothing.
            m_zenlelioFileHandle?.Close();
            base.Dispose(disposing);
        }

        public override void WriteChannelData<T>(T[] srcBuffer, int timePoint, int plane, int channel, Rectangle region)
        {
            if (m_zenlelioFileHandle == null)
            {
                throw new InvalidOperationException("CZI file handle is not initialized. Call Setup() before writing data.");
            }

            //Find the number of the next tile in this particular plane
            var nextTileInPlane = m_tileWritesPerPlane.TryGetValue((timePoint, plane, channel), out var tile) ? tile : 0;
            // The first write for a (T, Z, C) key gets M index 0, the next gets 1, and so on;
            // three tiles for T 0, Z 2, C 1 get M 0, 1 and 2 whatever their X and Y positions.
            m_tileWritesPerPlane[(timePoint, plane, channel)] = nextTileInPlane + 1;

            //multiple write calls according to bounds
            var writeBounds = new SubsetBounds();
            // Each sub-block covers exactly one C, Z, T and M, while X, Y, width and height come
            // from the region.
            writeBounds.SizeC = 1;
            writeBounds.SizeZ = 1;
            writeBounds.SizeT = 1;
            writeBounds.SizeM = 1;
            writeBounds.SizeX = region.Width;
            writeBounds.SizeY = region.Height;
            writeBounds.StartC = channel;
            writeBounds.StartZ = plane;
            writeBounds.StartT = timePoint;
            writeBounds.StartM = nextTileInPlane;
            writeBounds.StartX = region.X;
            writeBounds.StartY = region.Y;

            var image = new ImageSubBlock(m_pixelType, writeBounds);
            // The source stride is the region width times bytes per pixel, so srcBuffer must hold
            // tightly packed rows covering exactly this region.
            image.CopyPixelsFromArray(writeBounds, Int32Rect.Empty, srcBuffer, region.Width * m_bytesPerPixel, 0, m_pixelType, new Int32Rect(0, 0, region.Width, region.Height), Int32Rect.Empty, BoundsOrigin.Relative);
            m_zenlelioFileHandle.AppendSubBlock(image, 0, ZisRawCompression.Uncompressed);
        }

        // The metadata XML as ZisRawFile.WriteMetadata serializes it.
        private static string MetadataXml(ImageMetadataStore metadata)
        {
            // The metadata goes into an "ImageDocument" storage under a "Metadata" element, and
            // its string form is returned.
            var storage = new Zenlelio.Micro.XStorage("ImageDocument");
            storage.SaveElementData("Metadata", metadata);
            return storage.ToString();
        }

        private PixelType GetPixelType(ExportPixelType sisPixelType)
        {
            switch (sisPixelType)
            {
                case ExportPixelType.UInt8:
                    return PixelType.Gray8;

                case ExportPixelType.UInt16:
                    return PixelType.Gray16;

                // 32-bit integer data has no CZI pixel type here, so it is rejected rather than
                // converted.
                case ExportPixelType.UInt32:
                    throw new ArgumentException("Incompatible pixel type. Export of 32-bit integer image data to CZI is currently not supported.");

                case ExportPixelType.Float32:
                    return PixelType.Gray32Float;

                default:
                    throw new ArgumentException("Unknown pixel type");
            }
        }

        public override bool ValidateRegion(IImage5D image, Region region, out string message, out bool isError)
        {
            //Check to see if the plane size is greater than 2GB
            long bytesPerPlane = (long)region.SizeX * (long)region.SizeY * (long)image.Bounds.SizeC;
            // The byte count spans all channels of the image, not only the region's size; UInt8
            // and any other type count one byte per pixel. For example, 40000 × 30000 pixels × 2
            // channels of UInt16 gives 4.8e9 bytes, which is over the limit.
            if (image.PixelType == calnera.ImageAbstraction.PixelType.UInt16)
            {
                bytesPerPlane *= 2; // 2 bytes per pixel
            }
            else if (image.PixelType == calnera.ImageAbstraction.PixelType.UInt32 || image.PixelType == calnera.ImageAbstraction.PixelType.Float32)
            {
                bytesPerPlane *= 4; // 4 bytes per pixel
            }
            // Above 2^31 bytes the region is reported as not valid, but isError stays false, so
            // callers treat it as a warning; otherwise the base result, always valid with no
            // message, applies.
            if (bytesPerPlane > 2147483648L)
            {
                message = "The region to be exported exceeds 2GB per plane and will not be compatible with calnera Cloud";
                isError = false;
                return false;
            }
            return base.ValidateRegion(image, region, out message, out isError);
        }

        private static double[] GetTimestamps(IImage5D image, TimeSpan offset, int firstT, int sizeT)
        {
            // Times are made relative to the first exported T, so the first value is 0; with
            // firstT 3, sizeT 3 and source times 6, 8 and 10 s the result is [0, 2, 4].
            return Enumerable.Range(firstT, sizeT)
                .Select(sourceT => (image.GetTime(sourceT) - offset).TotalSeconds)
                .ToArray();
        }

        private static double[] GetTimestamps(IImage5D image, IEnumerable<ExportMapping> mappings)
        {
            // Sorting by target T puts the timestamps in output order, and for a repeated target T
            // only the first mapping's source time is kept.
            var times = new SortedDictionary<int, TimeSpan>();
            foreach (var mapping in mappings)
            {
                if (!times.ContainsKey(mapping.Target.T))
                {
                    times[mapping.Target.T] = image.GetTime(mapping.Source.T);
                }
            }

            if (times.Count == 0)
            {
                return [];
            }

            // Each value is the time relative to the lowest target T, so targets 0 and 1 mapped to
            // sources at 10 s and 14 s give [0, 4].
            var first = times.First().Value;
            return times.Values
                .Select(ts => (ts - first).TotalSeconds)
                .ToArray();
        }
    }
}
