/*
 * Writes an export region into a single OME-TIFF file. Setup records the target origin and the
 * first Z and T index, then creates an LZW writer sized to the target bounds, sets pixel size and
 * per-channel colours, and opens FileName. WriteChannelData shifts each incoming rectangle, plane
 * and time point into target-relative coordinates before passing them to that writer. Setup must
 * therefore run before any write, and Dispose closes the writer.
 */
using calnera.ImageAbstraction;
using calnera.tiffwriter;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace calnera.ImageExport
{
    public class OmeTiffExportTarget : BasicExportTarget
    {
        private OmeTiffWriter m_writer = null;

        /// <summary>
        /// Target origin and first Z/T index, subtracted from every incoming coordinate so that the
        /// writer sees zero-based positions.
        /// </summary>
        private int m_offsetX = 0;
        private int m_offsetY = 0;
        private int m_offsetZ = 0;
        private int m_offsetT = 0;

        public OmeTiffExportTarget()
        {
            // Data is requested in XYCZT order, so channels of a plane arrive before the next
            // plane.
            RequiredDimensionOrder = ExportDimensionOrder.XYCZT;
            FillEmptyPlanes = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (m_writer != null)
                m_writer.Close();

            base.Dispose(disposing);
        }

        public override void Setup(IImage5D source, Region sourceRegion, TargetDescription targetDescription, IEnumerable<objectstore.features.ExportMapping> mappings)
        {
            var bounds = targetDescription.Bounds;
            if (bounds.IsEmpty)
                throw new ArgumentException("Target bounds must not be empty.", nameof(targetDescription));

            // These offsets are recorded before the writer is created, and WriteChannelData
            // depends on them.
            m_offsetX = targetDescription.Bounds.X;
            m_offsetY = targetDescription.Bounds.Y;
            m_offsetZ = targetDescription.StartZ;
            m_offsetT = targetDescription.StartT;

            m_writer = new OmeTiffWriter(TiffCompression.TIFF_LZW);
            // ChannelNames is read here, so it has to be assigned before Setup is called.
            m_writer.Setup(bounds.Width, bounds.Height, targetDescription.SizeC, targetDescription.SizeZ, targetDescription.SizeT, targetDescription.PixelType, ChannelNames);

            m_writer.SetPixelSize(targetDescription.PixelSize.X, targetDescription.PixelSize.Y, targetDescription.PixelSize.Z);

            m_writer.SetChannelColors(GetChannelColors(targetDescription.ChannelSettings).ToArray());

            // The file is opened only after size, pixel size and colours are configured.
            m_writer.Open(FileName);
        }

        public override void WriteChannelData<T>(T[] srcBuffer, int t, int z, int c, Rectangle region)
        {
            if (m_writer == null)
                throw new InvalidOperationException("Writer is not initialized. Call Setup() before writing data.");

            // adjust the region to match the target description
            region.Offset(-m_offsetX, -m_offsetY);

            // Rectangle is a struct, so the offset above changes only this local copy. Example:
            // bounds at (100,50), StartZ 3, StartT 0; a region at (120,60) with z=5, t=1 is
            // written at (20,10), plane 2, time 1.
            m_writer.WriteData(new NullProgressMonitor(), c, z - m_offsetZ, t - m_offsetT, region, srcBuffer);
        }

        private IEnumerable<int> GetChannelColors(ChannelSettings[]? channelSettings)
        {
            // Without channel settings the sequence is empty, and no colour is produced for any
            // channel.
            if (channelSettings == null) yield break;

            foreach (var channelSetting in channelSettings)
            {
                // A missing setting, a missing gradient or a gradient with no control points falls
                // back to white.
                if (channelSetting?.Gradient == null || !channelSetting.Gradient.ControlPoints.Any())
                {
                    yield return PackColor(Color.White);
                }
                else
                {
                    // OrderByDescending keeps the original order for equal values, so on ties the
                    // first control point in list order wins.
                    var brightest = channelSetting.Gradient.ControlPoints.OrderByDescending(cp => cp.Color.GetBrightness()).First();

                    yield return PackColor(brightest.Color);
                }
            }
        }

        internal static int PackColor(Color color)
        {
            // Packs RGBA with red in the top byte, e.g. opaque red (255,0,0,255) gives 0xFF0000FF;
            // a red value of 128 or more yields a negative int, and white gives -1.
            return color.R << 24 | color.G << 16 | color.B << 8 | color.A;
        }
    }
}
