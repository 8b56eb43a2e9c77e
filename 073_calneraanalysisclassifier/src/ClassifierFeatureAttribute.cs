using System;

namespace calnera.analysis.classifier
{
    /// <summary>
    /// Attribute that specifies a classifier feature.
    /// </summary>
    public class ClassifierFeatureAttribute : Attribute
    {
        public string Identifier { get; }

        public string Name { get; }

        public int SampleCount2D { get; }

        public int SampleCount3D { get; }

        /// <summary>
        /// Only Group has a protected setter, so subclasses can change it after construction.
        /// </summary>
        public ClassifierFeatureGroup Group { get; protected set; }

        /// <summary>
        /// Creates a new instance of ClassifierFeatureAttribute
        /// </summary>
        /// <param name="identifier">The identifier of the feature.</param>
        /// <param name="name">A localized name of the feature.</param>
        /// <param name="sampleCount2d">Number of 2D Samples the feature generates</param>
        /// <param name="sampleCount3d">Number of 3D Samples the feature generates</param>
        /// <param name="group">Group for the new feature.</param>
        public ClassifierFeatureAttribute(string identifier, string name, int sampleCount2d, int sampleCount3d, ClassifierFeatureGroup group)
        {
            if (string.IsNullOrWhiteSpace(identifier))
                throw new ArgumentNullException("identifier");

            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException("name");

            if (sampleCount2d <= 0)
                throw new ArgumentException("SampleCount needs to be greater than zero!");

            if (sampleCount3d <= 0)
                throw new ArgumentException("SampleCount needs to be greater than zero!");

            Identifier = identifier;
            Name = name;
            Group = group;
            SampleCount2D = sampleCount2d;
            SampleCount3D = sampleCount3d;
        }
    }
}
