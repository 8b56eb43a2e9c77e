using System;
using System.Collections.Generic;
using System.IO;
using calnera.ImageAbstraction;

namespace calnera.ImageExport
{
    /// <summary>
    /// Shared base for export targets: remembers the overwrite choice across files and supplies
    /// default disposal and region validation.
    /// </summary>
    public abstract class BasicExportTarget : IExportTarget
    {
        /// <summary>
        /// Ensures continuity between consecutive CheckFileExists calls
        /// </summary>
        OverwriteOptions m_lastOption;

        /// <summary>
        /// Last file name used for export.
        /// </summary>
        public string FileName { get; set; } = "";

        public bool FillEmptyPlanes { get; protected set; } = false;

        public bool KeepOriginalCZT { get; protected set; }
        public ExportDimensionOrder RequiredDimensionOrder { get; protected set; }
        public IList<string> ChannelNames { get; set; }

        public Func<string, OverwriteOptions> OverwriteCallback { get; set; }

        public abstract void Setup(IImage5D source, Region sourceRegion, TargetDescription targetDescription, IEnumerable<objectstore.features.ExportMapping> mappings);
        public abstract void WriteChannelData<T>(T[] srcBuffer, int timePoint, int plane, int channel, System.Drawing.Rectangle region);

        /// <summary>
        /// Returns the name to export to, or null when the file must be skipped, including when the
        /// existence check itself throws.
        /// </summary>
        protected string CheckFileExists(string fileNameToCheck)
        {
            try
            {
                if (!System.IO.File.Exists(fileNameToCheck))
                {
                    //File does not exist yet - export
                    return fileNameToCheck;
                }
            }
            catch (Exception)
            {
                return null;
            }

            // A remembered "always" answer wins over the callback, so the user is asked once per
            // target instance for a whole series of files.
            if(m_lastOption == OverwriteOptions.SkipAlways)
            {
                //Never overwrite existing files - do not export
                return null;
            }

            if (m_lastOption == OverwriteOptions.OverwriteAlways)
            {
                //Always overwrite existing files - export
                return fileNameToCheck;
            }

            // Without a callback an existing file is never overwritten.
            if(OverwriteCallback == null)
            {
                //No handler for time being - do not export
                return null;
            }

            // The answer is stored even for the "once" options, but only the two "always" values
            // short-circuit later calls, so a "once" answer causes a new prompt for the next
            // existing file.
            m_lastOption = OverwriteCallback(fileNameToCheck);
            switch (m_lastOption)
            {
                case OverwriteOptions.OverwriteOnce:
                case OverwriteOptions.OverwriteAlways:
                    //Export handler allows us to overwrite this time - export
                    return fileNameToCheck;
                default:
                    //Export handler says don't overwrite this time - do not export
                    return null;
            }
        }

        private bool m_isDisposed = false;
        protected virtual void Dispose(bool disposing)
        {
            m_isDisposed = true;
        }

        /// <summary>
        /// Dispose(bool) runs at most once per instance.
        /// </summary>
        public void Dispose()
        {
            if (!m_isDisposed)
            {
                Dispose(true);
            }
        }

        /// <summary>
        /// Default accepts every region with no message; derived targets override to add format
        /// limits.
        /// </summary>
        public virtual bool ValidateRegion(IImage5D image, Region region, out string message, out bool isError)
        {
            message = null;
            isError = false;
            return true;
        }
    }
}
