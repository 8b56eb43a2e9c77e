/*
 * Stateless entry point that creates TIFF reader and writer objects and reports the last native
 * libtiff error message.
 */
using Zenlelio.Micro.Native.Implementation.Interop;
using Zenlelio.Micro.Native.Interfaces;
using static Zenlelio.Micro.Native.Implementation.Interop.NativeInterop;

namespace Zenlelio.Micro.Native.Implementation
{
    /// <inheritdoc />
    internal class OpenLibTiff : IOpenLibTiff
    {
        /// <inheritdoc />
        public string? GetErrorMessage()
        {
            return Instance.LibTiffGetLastErrorMessage();
        }

        /// <inheritdoc />
        public ILibTiffWrite TIFFOpen(string filename, string mode)
        {
            // Each call creates a new writer; the file name and mode are passed to it unchanged.
            return new LibTiffWriter(filename, mode);
        }

        /// <inheritdoc />
        public ILibTiffRead? TiffOpenRead(string filename)
        {
            return new LibTiffReader(filename);
        }
    }
}
