using System;
using Zenlelio.Micro.Native.Implementation.Interop;
using Zenlelio.Micro.Native.Interfaces;
using static Zenlelio.Micro.Native.Implementation.Interop.NativeInterop;

namespace Zenlelio.Micro.Native.Implementation
{
    /// <inheritdoc/>
    internal class LsmImporterFactory : ILSMImportFactory
    {
        /// <inheritdoc/>
        public bool CreateLSMImporter(string fileName, bool delayLoad, out ILSMImporter? importer)
        {
            // Declared outside the try so the catch can dispose a handle that was created before
            // the failure.
            SafeHandleLsmImporter? handle = null;
            try
            {
                IntPtr p = Instance.CreateLsmImporter();

                // Everything from here needs to be disposed in case of a failure.
                handle = new SafeHandleLsmImporter(p);
                // If opening the file throws, the catch below disposes the handle created just
                // above.
                Instance.LsmImporterOpenFile(handle.DangerousGetHandle(), fileName, delayLoad);

                importer = new LsmImporter(handle);
                return true;
            }
            catch
            {
                // Something failed while setting up the native importer => we need to dispose
                // the handle.
                handle?.Dispose();
                importer = null;
                // All failures, of any exception type, are reported only as false with a null
                // importer.
                return false;
            }
        }
    }
}
