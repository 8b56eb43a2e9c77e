/*
 * Lists the three model kinds an operation declares through ModelType.
 */
namespace calnera.analysis.operations.dl
{
    public enum DLModelTypes
    {
        ONNXSemantic,
        ContainerSemantic,
        ContainerInstance,
    }
}
