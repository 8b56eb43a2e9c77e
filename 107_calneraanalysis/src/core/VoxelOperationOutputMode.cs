namespace calnera.analysis.core
{
    /// <summary>
    /// Numbered to match VoxelResultMode, where TempDocument is 1 and NewDocument is 4; keep the
    /// values aligned.
    /// </summary>
    public enum VoxelOperationOutputMode
    {
	    Undefined = 0,
	    TempDocument = 1,
	    NewDocument = 4,
	    NewImage = TempDocument, NEW_CHANNEL = TempDocument, Image = TempDocument // new channels in the pipeline's document, as the classifier and DL settings name it
    }
}
