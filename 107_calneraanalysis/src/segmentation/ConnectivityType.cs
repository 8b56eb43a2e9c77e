namespace calnera.analysis.segmentation
{
    /// <summary>
    /// Connectivity type for operations that have a SupportedConnectivityCollection attribute with support of multiple
    /// connectivity modes.
    /// </summary>
    public enum ConnectivityType
    {
        /// <summary>
        /// Only directly attached neighbours are considered.
        /// (Minimum amount of neighbours = 2.)
        /// </summary>
        Face = 0,

        /// <summary>
        /// Only pixels within the x - y plane are considered as neighbours. The pixels in the neighbouring layers are
        /// only taken into account, if they are direct neighbours of the pixel in the layer above or below.
        /// (Minimum amount of neighbours = 8.)
        /// </summary>
        FullXY = 1,

        /// <summary>
        /// All possibly following pixels are considered. The voxel is a cube, where the faces, edges and corners are
        /// considered as neighbours.
        /// (Minimum amount of neighbours = 26.)
        /// </summary>
        Full = 2,

        /// <summary>
        /// Only directly attached neighbours within the x - y plane are considered.
        /// (Minimum amount of neighbours = 4.)
        /// </summary>
        PlaneFace = 3,

        /// <summary>
        /// All possibly following pixels in the x - y plane are considered. The pixel is a square, where the faces,
        /// edges and corners are considered as neighbours.
        /// (Minimum amount of neighbours = 8.)
        /// </summary>
        PlaneFull = 4
    }
}
