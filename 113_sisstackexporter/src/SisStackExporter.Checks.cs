using System;
using System.IO;

namespace sisstackexporter
{
    internal partial class SisStackExporter
    {
        /// <summary>Whether the drive of the file has the bytes free; true when it can't be told.</summary>
        private bool checkDiskSize(string filename, long bytes)
        {
            try
            {
                string root = Path.GetPathRoot(Path.GetFullPath(filename));
                if (string.IsNullOrEmpty(root))
                    return true;
                return new DriveInfo(root).AvailableFreeSpace >= bytes;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>Whether the bytes are free in main memory; true when it can't be told.</summary>
        private bool checkRamSize(long bytes)
        {
            long available = calnera.browser.util.MemoryInfo.Get().AvailableVirtualMemory;
            return available <= 0 || available >= bytes;
        }
    }
}
