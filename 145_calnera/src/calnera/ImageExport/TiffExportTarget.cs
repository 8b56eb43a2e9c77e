/*
 * Writes an export region as a series of TIFF files: one file per time point, plane and channel in
 * Default mode, or one multi-page file per time point and channel in ZStack mode. Setup stores the
 * translation to a zero origin, the target size, the RGB flag, the pixel size and the channel
 * count. WriteChannelData opens a new LZW writer whenever the file key changes and names each file
 * from FileName with zero-padded suffixes. A page is marked complete when a region reaches the
 * bottom of the target. Dispose closes the last open writer.
 */
using calnera.ImageAbstraction;
using calnera.tiffwriter;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace calnera.ImageExport
{
    public class TiffExportTarget : BasicExportTarget
    {
        public enum FileMode
        {
            Default,

            /// <summary>
            /// Export as single multi-page Tiff per time frame and channel. Sets RequiredDimensionOrder to ExportDimensionOrder.XYZCT
            /// </summary>
            ZStack,
        }

        private readonly FileMode m_fileMode;
        /// <summary>
        /// The -1 start values differ from any non-negative index, so the first write always opens
        /// a file.
        /// </summary>
        private int m_timePoint = -1;
        private int m_plane = -1;
        private int m_channel = -1;
        private TiffWriter? m_tiffWriter = null;
        private bool m_asRgb;
        /// <summary>
        /// Used only to decide whether file names carry a channel suffix.
        /// </summary>
        private int m_channelCount;
        private PixelSize m_pixelSize;
        private Point m_targetTranslation;
        /// <summary>
        /// Target rectangle moved to (0,0); WriteChannelData uses its Bottom to detect the last
        /// strip of a page, and its emptiness marks a missing Setup.
        /// </summary>
        private Rectangle m_targetBounds;

        public TiffExportTarget()
            : this(FileMode.Default)
        { }

        public TiffExportTarget(FileMode fileMode)
        {
            m_fileMode = fileMode;
            if (fileMode == FileMode.ZStack)
                RequiredDimensionOrder = ExportDimensionOrder.XYZCT;

            KeepOriginalCZT = true;
        }

        public override void Setup(IImage5D source, Region sourceRegion, TargetDescription targetDescription, IEnumerable<objectstore.features.ExportMapping> mappings)
        {
            var bounds = targetDescription.Bounds;
            if (bounds.IsEmpty)
                throw new ArgumentException("Target bounds cannot be empty.", nameof(targetDescription));

            // Example: bounds at (100,50) give a translation of (-100,-50), so a source region at
            // (110,60) is written at (10,10).
            m_targetTranslation = new Point(-bounds.X, -bounds.Y);
            m_targetBounds = new Rectangle(Point.Empty, bounds.Size);
            m_asRgb = targetDescription.PixelType == ExportPixelType.RGB;
            m_pixelSize = targetDescription.PixelSize;
            m_channelCount = targetDescription.SizeC;
        }

        private string GetFileName(int timePoint, int plane, int channel)
        {
            // GetDirectoryName can return null, for example for a root path; an empty folder keeps
            // Path.Combine working.
            var folder = Path.GetDirectoryName(FileName);
            if (folder == null)
                folder = string.Empty;

            var baseName = Path.GetFileNameWithoutExtension(FileName);
            var fileExt = Path.GetExtension(FileName);

            string s;
            // Example: FileName "out/img.tif" with 3 channels, t=2, c=1 gives
            // "out/img_T00002_C01.tif" in ZStack mode. In Default mode with one channel, t=2,
            // plane 7 gives "out/img_T00002_Z00007.tif". An RGB target drops the channel suffix.
            if (m_fileMode == FileMode.ZStack)
                s = m_channelCount == 1 || m_asRgb ? $"_T{timePoint:00000}" : $"_T{timePoint:00000}_C{channel:00}";
            else
                s = m_channelCount == 1 || m_asRgb ? $"_T{timePoint:00000}_Z{plane:00000}" : $"_T{timePoint:00000}_Z{plane:00000}_C{channel:00}";

            return Path.Combine(folder, baseName + s + fileExt);
        }

        public override void WriteChannelData<T>(T[] srcBuffer, int timePoint, int plane, int channel, Rectangle region)
        {
            if (m_targetBounds.IsEmpty)
                throw new InvalidOperationException("Target bounds are not set. Call Setup() before writing data.");

            // adjust the region to match the target description
            region.Offset(m_targetTranslation);

            bool nextFile = false;

            if (m_fileMode == FileMode.ZStack)
            {
                // In ZStack mode a new plane with the same time point and channel stays in the
                // open file, and its data goes to further pages of that file.
                if (timePoint != m_timePoint || channel != m_channel)
                    nextFile = true;
                else
                {
                    if (plane != m_plane)
                        m_plane = plane;
                }
            }
            else
            {
                if (timePoint != m_timePoint || plane != m_plane || channel != m_channel)
                    nextFile = true;
            }

            if (nextFile)
            {
                // When the existence check returns null, the write is dropped and the stored key
                // is left unchanged. A later call with the same key therefore checks the file
                // again.
                var fileName = CheckFileExists(GetFileName(timePoint, plane, channel));
                if (fileName == null)
                    return;

                // The previous file is released before the writer is replaced.
                if (m_tiffWriter != null)
                    m_tiffWriter.Dispose();

                m_tiffWriter = new TiffWriter(TiffCompression.TIFF_LZW);
                m_tiffWriter.Open(fileName);
                m_tiffWriter.SetPixelSize(m_pixelSize.X, m_pixelSize.Y);

                m_timePoint = timePoint;
                m_plane = plane;
                m_channel = channel;
            }

            // Rectangle.Bottom is exclusive: with a target height of 512, a strip at Y 384 and
            // height 128 has Bottom 512 and ends the page.
            var termination = region.Bottom == m_targetBounds.Bottom;

            // The writer is still null only if the first file was skipped, in which case nothing
            // is written.
            m_tiffWriter?.WriteToPage(new NullProgressMonitor(), region, srcBuffer, $"t={timePoint}, p={plane}, c={channel}", termination, m_targetBounds.Height, m_asRgb);
        }

        protected override void Dispose(bool disposing)
        {
            m_tiffWriter?.Close();
            // Clearing the field makes a repeated Dispose a no-op for the writer.
            m_tiffWriter = null;

            base.Dispose(disposing);
        }
    }
}
