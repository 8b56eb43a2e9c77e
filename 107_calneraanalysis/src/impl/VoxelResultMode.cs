namespace calnera.analysis.impl
{
    /// <summary>
    /// Shares values 0, 1 and 4 with VoxelOperationOutputMode; the extra modes fill 2, 3 and 5.
    /// </summary>
    public enum VoxelResultMode
    {
        Undefined = 0,
        TempDocument = 1,
        NewImageSet = 2, //Replaces all scopes with the results of this operation
        Replace = 3, //Will replace or add results with existing results (e.g. BCC binary mask: Will add plane)
        NewDocument = 4,
        NewChannels = 5, //Source channels will be ignored.
        Annotation = 6 // annotation output, as the analysis UI (088) names it
    }
}
