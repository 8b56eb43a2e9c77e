namespace calnera.analysis.core
{
    /// <summary>
    /// Custom marks operations that supply their own storage creation.
    /// </summary>
    public enum VoxelOperationType
    {
        General,
        Custom, //Use this for operations with overloaded CreateStorage implementation
        ChannelSelectingOnly //Outputs only channels selected from the input; their names must stay unique
    }
}
