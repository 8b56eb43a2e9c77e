/*
 * Enumerates the three operation kinds reported by IDLOperation.DLOperationType.
 */
namespace calnera.analysis.operations.dl
{
    public enum DLOperationTypes
    {
        Reconstruction,
        Segmentation,
        Classification
    }
}
