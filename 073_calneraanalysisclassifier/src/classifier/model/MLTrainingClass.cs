using calnera.machinelearning.core;

namespace calnera.analysis.classifier.classifier.model
{
    /// <summary>
    /// A labelled class. Color is stored as an integer and IsBackgroundClass marks the background
    /// class.
    /// </summary>
    public class MLTrainingClass : IObjectClass
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        public int Color { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// Inactive groups are not shown.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is the background class.
        /// </summary>
        public bool IsBackgroundClass { get; set; }
    }
}
