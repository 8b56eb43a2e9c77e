namespace calnera.analysis.core
{
    /// <summary>
    /// A voxel storage presented at reduced resolution over BaseVoxelStorage, used for previews.
    /// </summary>
    public interface ZoomedVoxelStorage : VoxelStorage
    {
	    /// <summary>
	    /// Storage at full resolution that the zoomed reads resolve against.
	    /// </summary>
	    VoxelStorage BaseVoxelStorage { get; }

        /// <summary>
        /// The maximum size the zoom factors are chosen so as to not exceed when producing low resolution previews.
        /// This can be somewhat larger than the bounds of the actual scope.
        /// </summary>
	    Bounds4D? MaxUsableBounds { get; set; }
    }
}
