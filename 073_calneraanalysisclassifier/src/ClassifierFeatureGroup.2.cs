/*
 * Enumerates the five groups that a classifier feature can belong to.
 */
namespace calnera.analysis.classifier
{
    public enum ClassifierFeatureGroup
    {
        Color,
        Edge,
        Texture,
        Orientation,
        Others
    }
}
