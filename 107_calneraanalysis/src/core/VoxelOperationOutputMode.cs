/*
 * Voxel output modes; Undefined is 0, so it is the enum's default value.
 */
namespace calnera.analysis.core
{
    public enum VoxelOperationOutputMode
    {
	    Undefined = 0,
	    TempDocument = 1,
	    NewDocument = 4
    }
}
