/*
 * Stateless wrapper that passes OpenGPS writing and reading straight to
 * OpenGpsExporterInterop.Instance, with the file name and options unchanged.
 */
using Zenlelio.Micro.Native.Implementation.Interop;
using Zenlelio.Micro.Native.Interfaces;

namespace Zenlelio.Micro.Native.Implementation
{
    /// <inheritdoc />
    internal class OpenGpsExporter : IOpenGpsExporter
    {
        /// <inheritdoc />
        public void Write(string fileName, OpenGpsExportInfo info, OpenGpsExportOptions options)
        {
            OpenGpsExporterInterop.Instance.Write(fileName, info, options);
        }

        /// <inheritdoc />
        public OpenGpsImportInformation Read(string fileName)
        {
            return OpenGpsExporterInterop.Instance.Read(fileName);
        }
    }
}
