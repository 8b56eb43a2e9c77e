/*
 * Parameters for creating a voxel storage. The defaults describe a new, uncompressed document
 * named untitled with no source scope or scope name, and callers override properties as needed.
 */
using calnera.ImageAbstraction;

namespace calnera.analysis.core
{
    public class VoxelStorageCreateParams
    {
        public VoxelStorageCreateParams()
        {
            DocumentName = "untitled";
            SourceScopeID = null;
            ScopeName = null;
            Mode = VoxelStorageCreateMode.NewDocument;
            Compression = KnownImageCompressions.None;
        }
        public string DocumentName { get; set; }
        public string? SourceScopeID { get; set; }
        public string? ScopeName { get; set; }
        public VoxelStorageCreateMode Mode { get; set; }
        public string Compression { get; set; } 
    }
}
