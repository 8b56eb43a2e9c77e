namespace calnera.browser
{
    /// <summary>The kind of analysis step a script belongs to.</summary>
    public enum OperationType
    {
        VoxelOperation,
        SegmentGeneration,
        SegmentOperation,
    }

    /// <summary>
    /// A script as the script editor is asked to show it: its file, the analysis step it belongs
    /// to and whether that step is the active one.
    /// </summary>
    public interface IScriptFileDefinition
    {
        string Filename { get; set; }

        OperationType OpType { get; set; }

        string OpName { get; set; }

        bool IsActive { get; set; }
    }
}
