namespace calnera.analysis.core
{
    /// <summary>
    /// An undoable command of the host's history that the analysis engine hands back to the site
    /// (to revert a result or to record it); the site gives it its meaning.
    /// </summary>
    public interface IAnalysisCommand
    {
    }

    /// <summary>
    /// A host command that holds the result of one pipeline operation.
    /// </summary>
    public interface IAnalysisOperationCommand : IAnalysisCommand
    {
    }
}
