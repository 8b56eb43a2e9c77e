namespace calnera.tiffwriter {
    public partial class TiffWriter {
        private int m_pageRow;

        /// <summary>
        /// Creates the file; a file already open is closed first.
        /// </summary>
        public unsafe void Open(string fileName) {
            CloseIfOpen();
            m_tiff = global::Globals.OpenForWriting(fileName, false);
            m_pageRow = 0;
        }

        /// <summary>
        /// Writes the full-width rows of region to the current page: the rows follow the rows
        /// written before, so regions come top to bottom. The first rows of a page set its fields
        /// (pageHeight rows, one sample per pixel, or three interleaved R, G, B bytes with asRgb);
        /// with termination the page is finished and the next write starts a new page.
        /// </summary>
        public unsafe void WriteToPage<T>(calnera.ImageAbstraction.IProgressMonitor monitor, System.Drawing.Rectangle region, T[] data, string description, bool termination, int pageHeight, bool asRgb) {
            if (m_tiff == null) {
                throw new System.IO.IOException("File not opened");
            }
            int samples = asRgb ? 3 : 1;
            int bytesPerSample = global::Globals.GetBytesPerPixel<T>();
            if (m_pageRow == 0) {
                global::Globals.SetPageFields(m_tiff, region.Width, pageHeight, samples, bytesPerSample, typeof(T) == typeof(float), m_compression, m_resX, m_resY, description);
            }
            System.Runtime.InteropServices.GCHandle pin = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
            try {
                global::Globals.WriteRows(m_tiff, (byte*)pin.AddrOfPinnedObject(), region.Height, region.Width * samples * bytesPerSample, m_pageRow);
            }
            finally {
                pin.Free();
            }
            m_pageRow += region.Height;
            if (termination) {
                global::Globals.TIFFWriteDirectory(m_tiff);
                m_pageRow = 0;
            }
        }
    }
}
