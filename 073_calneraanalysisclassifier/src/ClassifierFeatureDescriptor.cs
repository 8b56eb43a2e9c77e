using System;
using System.Reflection;

namespace calnera.analysis.classifier
{
    /// <summary>
    /// Describes a classifier feature, as well as methods to create new instances of the feature
    /// </summary>
    public abstract class ClassifierFeatureDescriptor
    {
        /// <summary>
        /// By default a feature produces one sample in 2D and one in 3D. Subclasses set the
        /// identifier, name and group.
        /// </summary>
        public ClassifierFeatureDescriptor()
        {
            SampleCount2D = 1;
            SampleCount3D = 1;
        }

        /// <summary>
        /// Creates a new instance of this feature.
        /// </summary>
        /// <param name="scale">Scale of feature.</param>
        /// <returns>The new feature instance.</returns>
        public abstract ClassifierFeature CreateInstance(double scale, bool is3d);

        /// <summary>
        /// Gets or sets the identifier of the classifier feature.
        /// </summary>
        public string Identifier { get; protected set; }

        /// <summary>
        /// Gets or sets the localized name of the feature.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Gets or sets the number of samples calculated by this feature
        /// </summary>
        public int SampleCount2D { get; protected set; }

        /// <summary>
        /// Gets or sets the number of 3D samples calculated by this feature
        /// </summary>
        public int SampleCount3D { get; protected set; }

        /// <summary>
        /// Gets or sets the group of the classifier feature.
        /// </summary>
        public ClassifierFeatureGroup Group { get; protected set; }

        /// <summary>
        /// Tries to create a classifier feature descriptor from a specified type.
        /// </summary>
        /// <param name="type">Type of feature to create descriptor for.</param>
        /// <returns>A new classifier feature descriptor.</returns>
        public static ClassifierFeatureDescriptor CreateFromType(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            if (!type.IsSubclassOf(typeof(ClassifierFeature)))
                throw new ArgumentException("Type is not a classifier feature!");

            return new ReflectionClassifierFeatureDescriptor(type);
        }
    }

    /// <summary>
    /// Provides a reflection based implementation of the ClassifierFeatureDescriptor interface.
    /// </summary>
    public class ReflectionClassifierFeatureDescriptor : ClassifierFeatureDescriptor
    {
        public ReflectionClassifierFeatureDescriptor(Type type)
        {
            m_type = type;

            var featureAttribute = (ClassifierFeatureAttribute)Attribute.GetCustomAttribute(m_type, typeof(ClassifierFeatureAttribute));
            if (featureAttribute == null)
                throw new InvalidOperationException("Classifier feature attribute is not specified!");

            Identifier = featureAttribute.Identifier;
            Name = featureAttribute.Name;
            Group = featureAttribute.Group;
            SampleCount2D = featureAttribute.SampleCount2D;
            SampleCount3D = featureAttribute.SampleCount3D;
        }

        /// <summary>
        /// The feature type needs a public constructor taking (descriptor, double scale, bool is3d)
        /// in that order. Otherwise Activator throws at creation time, not when the descriptor is
        /// built.
        /// </summary>
        public override ClassifierFeature CreateInstance(double scale, bool is3d)
        {
            object[] param = new object[3];
            param[0] = this;
            param[1] = scale;
            param[2] = is3d;
            return (ClassifierFeature)Activator.CreateInstance(m_type, param);
        }

        private Type m_type;
    }
}
