using calnera.ImageAbstraction;
using calnera.objectstore.features;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace calnera.ImageExport
{
    /// <summary>
    /// An output format for exported image data; Setup is called before any WriteChannelData.
    /// </summary>
    public interface IExportTarget: IDisposable
    {
        /// <summary>
        /// When true, planes with no data are still written so the file layout stays complete.
        /// </summary>
        bool FillEmptyPlanes { get; }

        /// <summary>
        /// When true, callers pass source time, plane and channel indices unchanged.
        /// </summary>
        bool KeepOriginalCZT { get; }

        /// <summary>
        /// Writes the pixel data of a region of one channel plane.
        /// </summary>
        void WriteChannelData<T>(T[] srcBuffer, int timePoint, int plane, int channel, Rectangle region);

        /// <summary>
        /// Set up the export target with the source image and region.
        /// </summary>
        void Setup(IImage5D source, Region sourceRegion, TargetDescription targetDescription, IEnumerable<ExportMapping> mappings);

        /// <summary>
        /// Validate the region for the target export format, if needed.
        /// </summary>
        bool ValidateRegion(IImage5D image, Region region, out string message, out bool isError);

        string FileName { get; set; }

        /// <summary>
        /// The order in which planes must be delivered; None means the target sets no order.
        /// </summary>
        ExportDimensionOrder RequiredDimensionOrder { get; }

        /// <summary>
        /// Asked with a file name when that file already exists, to decide whether to overwrite or
        /// skip it.
        /// </summary>
        Func<string, OverwriteOptions>? OverwriteCallback { get; set; }

        IList<string>? ChannelNames { get; set; }
    }
}
