/*
 * Enumerates the three ways a segmentation operation picks labels.
 */
namespace calnera.analysis.operations.dl
{
    public enum SemanticThresholdMethod
    {
        Auto,
        BestClass,
        BestClassAboveThreshold,
    }
}
