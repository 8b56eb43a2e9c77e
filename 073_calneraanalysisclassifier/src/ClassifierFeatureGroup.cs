using System;

namespace calnera.analysis.classifier
{
    /// <summary>
    /// LR only: Enum for categorization of all features
    /// </summary>
    public enum ClassifierFeatureGroup
    {
        Color,
        Edge,
        Texture,
        Orientation,
        /// <summary>
        /// Catch-all group for features outside the four named groups.
        /// </summary>
        Others
    }
}
