/*
 * Declares a settable output mode and output file path for a voxel operation.
 */
namespace calnera.analysis.core
{
    public interface IVoxelOperation
    {
        VoxelOperationOutputMode OutputMode { get; set; }

        string OutputFilePath { get; set; }
    }
}
