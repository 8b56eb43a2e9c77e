/*
 * Options for ZipComponent: path retention, which must stay true, splitting, and the archive
 * volume size (500 MB by default) that is passed on to Compressor.
 */
using ByteSizeLib;

namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    public class ZipSettings
    {
        public bool RetainFilePath { get; set; } = true;
        public bool EnableSplitting { get; set; } = true;
        public ByteSize ChunkSize { get; set; } = ByteSize.FromMegaBytes(500.0);
    }
}
