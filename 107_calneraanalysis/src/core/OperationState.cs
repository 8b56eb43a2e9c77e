namespace calnera.analysis.core
{
    /// <summary>
    /// Lifecycle of an operation; Error sits between Configured and Running, so numeric ordering
    /// does not follow execution order.
    /// </summary>
    public enum OperationState
    {
	    None = 0,
	    Configuring = 1,
	    Configured = 2,
	    Error = 3,
	    Running = 4,
	    Finished = 5,
	    Cancelled = 6, // the view parts (088) show the voxel output of a cancelled operation
	    Removed = 7, Disposed = 8, // removed from its pipeline (the settings controls of 088 and 139 stop updating)
    }
}
