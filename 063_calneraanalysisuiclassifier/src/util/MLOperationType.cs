/*
 * Enumerates three operation kinds: Voxel, Segmenter and Object.
 */
namespace calnera.analysis.ui.classifier.util
{
    public enum MLOperationType
    {
        Voxel,
        Segmenter,
        Object
    }
}
