using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml.Linq;

namespace calnera.tiffwriter {
    /// <summary>
    /// Writes one OME-TIFF: a page per channel, plane and time point in XYCZT order, the first
    /// page carrying the OME-XML description of sizes, pixel type, pixel sizes and channels. The
    /// data of each page may come in regions of any order; the pages are written on Close.
    /// </summary>
    public class OmeTiffWriter : IDisposable {
        private const string OmeNamespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06";

        private readonly TiffCompression m_compression;
        private int m_sizeX;
        private int m_sizeY;
        private int m_sizeC;
        private int m_sizeZ;
        private int m_sizeT;
        private calnera.ImageAbstraction.PixelType m_pixelType;
        private int m_bytesPerSample;
        private IList<string> m_channelNames;
        private double m_pixelSizeX = 1d;
        private double m_pixelSizeY = 1d;
        private double m_pixelSizeZ = 1d;
        private int[] m_channelColors;
        private byte[][] m_pages;
        private unsafe global::tiff* m_tiff;

        public OmeTiffWriter(TiffCompression compression) {
            m_compression = compression;
        }

        /// <summary>
        /// Sizes of the image and its pixel type (an enum numbered as calnera.ImageAbstraction.PixelType:
        /// 8, 16 or 32 bit unsigned, or 32 bit float).
        /// </summary>
        public void Setup(int sizeX, int sizeY, int sizeC, int sizeZ, int sizeT, Enum pixelType, IList<string> channelNames) {
            m_sizeX = sizeX;
            m_sizeY = sizeY;
            m_sizeC = sizeC;
            m_sizeZ = sizeZ;
            m_sizeT = sizeT;
            m_pixelType = (calnera.ImageAbstraction.PixelType)Convert.ToInt32(pixelType, CultureInfo.InvariantCulture);
            global::Globals.GetPixelTypeString(m_pixelType);
            m_bytesPerSample = m_pixelType == calnera.ImageAbstraction.PixelType.UInt8 ? 1 : m_pixelType == calnera.ImageAbstraction.PixelType.UInt16 ? 2 : 4;
            m_channelNames = channelNames;
            m_pages = new byte[sizeC * sizeZ * sizeT][];
        }

        /// <summary>Pixel sizes in micrometres.</summary>
        public void SetPixelSize(double pixelSizeX, double pixelSizeY, double pixelSizeZ) {
            m_pixelSizeX = pixelSizeX;
            m_pixelSizeY = pixelSizeY;
            m_pixelSizeZ = pixelSizeZ;
        }

        /// <summary>One colour per channel, packed as RGBA with red in the top byte.</summary>
        public void SetChannelColors(int[] colors) {
            m_channelColors = colors;
        }

        public unsafe void Open(string fileName) {
            if (m_pages == null) {
                throw new InvalidOperationException("Setup must come before Open.");
            }
            m_tiff = global::Globals.OpenForWriting(fileName, false);
        }

        /// <summary>Puts the region of the page (channel c, plane z, time point t).</summary>
        public unsafe void WriteData<T>(calnera.ImageAbstraction.IProgressMonitor monitor, int c, int z, int t, Rectangle region, T[] data) {
            if (m_tiff == null) {
                throw new System.IO.IOException("File not opened");
            }
            int index = (t * m_sizeZ + z) * m_sizeC + c;
            byte[] page = m_pages[index] ?? (m_pages[index] = new byte[(long)m_sizeX * m_sizeY * m_bytesPerSample]);
            int rowBytes = region.Width * m_bytesPerSample;
            System.Runtime.InteropServices.GCHandle pin = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
            try {
                byte* source = (byte*)pin.AddrOfPinnedObject();
                fixed (byte* target = page) {
                    for (int y = 0; y < region.Height; y++) {
                        Buffer.MemoryCopy(source + (long)y * rowBytes,
                            target + ((long)(region.Y + y) * m_sizeX + region.X) * m_bytesPerSample, rowBytes, rowBytes);
                    }
                }
            }
            finally {
                pin.Free();
            }
        }

        /// <summary>Writes the pages (empty ones as zeros) and closes the file.</summary>
        public unsafe void Close() {
            if (m_tiff == null) {
                return;
            }
            try {
                string description = OmeXml();
                byte[] empty = null;
                for (int i = 0; i < m_pages.Length; i++) {
                    byte[] page = m_pages[i] ?? (empty ?? (empty = new byte[(long)m_sizeX * m_sizeY * m_bytesPerSample]));
                    global::Globals.SetPageFields(m_tiff, m_sizeX, m_sizeY, 1, m_bytesPerSample, m_pixelType == calnera.ImageAbstraction.PixelType.Float32,
                        m_compression, 25400d / m_pixelSizeX, 25400d / m_pixelSizeY, i == 0 ? description : null);
                    fixed (byte* p = page) {
                        global::Globals.WriteRows(m_tiff, p, m_sizeY, m_sizeX * m_bytesPerSample, 0);
                    }
                    global::Globals.TIFFWriteDirectory(m_tiff);
                }
            }
            finally {
                global::Globals.TIFFClose(m_tiff);
                m_tiff = null;
                m_pages = null;
            }
        }

        public void Dispose() {
            Close();
        }

        private string OmeXml() {
            XNamespace ns = OmeNamespace;
            CultureInfo inv = CultureInfo.InvariantCulture;
            var pixels = new XElement(ns + "Pixels",
                new XAttribute("ID", "Pixels:0"),
                new XAttribute("DimensionOrder", "XYCZT"),
                new XAttribute("Type", global::Globals.GetPixelTypeString(m_pixelType)),
                new XAttribute("SizeX", m_sizeX), new XAttribute("SizeY", m_sizeY),
                new XAttribute("SizeC", m_sizeC), new XAttribute("SizeZ", m_sizeZ), new XAttribute("SizeT", m_sizeT),
                new XAttribute("PhysicalSizeX", m_pixelSizeX.ToString(inv)),
                new XAttribute("PhysicalSizeY", m_pixelSizeY.ToString(inv)),
                new XAttribute("PhysicalSizeZ", m_pixelSizeZ.ToString(inv)),
                new XAttribute("BigEndian", "false"));
            for (int c = 0; c < m_sizeC; c++) {
                var channel = new XElement(ns + "Channel", new XAttribute("ID", "Channel:0:" + c), new XAttribute("SamplesPerPixel", 1));
                if (m_channelNames != null && c < m_channelNames.Count && m_channelNames[c] != null) {
                    channel.Add(new XAttribute("Name", m_channelNames[c]));
                }
                if (m_channelColors != null && c < m_channelColors.Length) {
                    channel.Add(new XAttribute("Color", m_channelColors[c]));
                }
                pixels.Add(channel);
            }
            pixels.Add(new XElement(ns + "TiffData", new XAttribute("IFD", 0), new XAttribute("PlaneCount", m_pages.Length)));
            var ome = new XElement(ns + "OME", new XElement(ns + "Image", new XAttribute("ID", "Image:0"), new XAttribute("Name", "Image"), pixels));
            return new XDeclaration("1.0", "UTF-8", null) + Environment.NewLine + ome.ToString(SaveOptions.DisableFormatting);
        }
    }
}
