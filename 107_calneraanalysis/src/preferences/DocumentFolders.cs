/*
 * Four folder choices; WorkingDirectory is 0, the enum's default value.
 */
namespace calnera.analysis.preferences
{
    public enum DocumentFolders
    {
        WorkingDirectory,
        TemporaryDirectory,
        SourceDocument,
        Custom
    }
}
