/*
 * Keeps at most one native libtiff handle along with resolution and compression settings. The
 * handle starts null, Close releases it and resets it to null, and disposal closes it only when it
 * is open. Resolution starts at 1 on each axis until SetPixelSize replaces it.
 */
namespace calnera.tiffwriter {
    public partial class TiffWriter : System.IDisposable {
        private double m_resX;
        private double m_resY;
        private unsafe global::tiff* m_tiff;
        private TiffCompression m_compression;

        public unsafe TiffWriter(TiffCompression compression) {
            m_resX = 1d;
            m_resY = 1d;
            m_tiff = null;
            m_compression = compression;
        }

        public unsafe TiffWriter() {
            m_resX = 1d;
            m_resY = 1d;
            m_tiff = null;
            m_compression = TiffCompression.None;
        }

        private unsafe void CloseIfOpen() {
            if (m_tiff != null) {
                Close();
            }
        }

        /// <summary>
        /// Throws IOException when no handle is open, so calling Close twice fails; disposal goes
        /// through CloseIfOpen instead.
        /// </summary>
        public unsafe void Close() {
            global::tiff* t = m_tiff;
            if (t == null) {
                throw new System.IO.IOException("File not opened");
            }
            global::Globals.TIFFClose(t);
            m_tiff = null;
        }

        public void SetPixelSize(double pixelSizeX, double pixelSizeY) {
            // Stores pixels per inch, using the 25400 micrometres in an inch: a size of 10 gives
            // 2540, and a size of 0 gives infinity.
            m_resX = 25400d / pixelSizeX;
            m_resY = 25400d / pixelSizeY;
        }

        /// <summary>
        /// With disposing false nothing is closed.
        /// </summary>
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                CloseIfOpen();
            }
        }

        public void Dispose() {
            Dispose(true);
            System.GC.SuppressFinalize((object)this);
            System.GC.KeepAlive((object)this);
        }
    }
}
