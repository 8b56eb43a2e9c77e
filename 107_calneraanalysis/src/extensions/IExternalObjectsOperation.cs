/*
 * Declares a settable object file path, an optional scope id and tag names.
 */
namespace calnera.analysis.extensions
{
    public interface IExternalObjectsOperation
    {
        string ObjectFilePath { get; set; }
        long? ObjectScopeId { get; set; }
        string[] Tags { get; set; }
    }
}
