/*
 * Options for Compressor: the archive type, whether to split from the start, the volume size (500
 * MB by default) and the tool location, which defaults to 7za.exe next to the executing assembly.
 */
using System.Reflection;
using ByteSizeLib;

namespace Zenlelio.PA.TWX.Shared.Modules.Compression.SevenZip
{
    public class CompressorSettings
    {
        public bool ForceChunking { get; set; } = false;
        public CompressionType Compression { get; set; }
        
        private static string GetDefaultPath()
        {
            return $@"{System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"7za.exe")}";
        }

        public ByteSize ChunkSize { get; set; } = ByteSize.FromMegaBytes(500.0d);
        public string ToolPath { get; set; } = GetDefaultPath();
    }
}
