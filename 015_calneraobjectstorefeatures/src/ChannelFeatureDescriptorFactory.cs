using System;

namespace calnera.objectstore.features
{
    /// <summary>
    /// Abstract implementation of a factory for channel dependant features.
    /// </summary>
    /// <typeparam name="T">Type of the IFeature of the descriptor it creates.</typeparam>
    /// <seealso cref="FeatureDescriptorFactory{T}" />
    /// <seealso cref="calnera.objectstore.features.IChannelFeatureDescriptorFactory" />
    public abstract class ChannelFeatureDescriptorFactory<T> : FeatureDescriptorFactory<T>, IChannelFeatureDescriptorFactory
        where T : IFeature
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelFeatureDescriptorFactory{T}"/> class.
        /// </summary>
        /// <param name="factoryId">Unique identifier of the feature factory.</param>
        /// <param name="name">Human readable name of the feature type.</param>
        protected ChannelFeatureDescriptorFactory(string factoryId, string name) : base(factoryId, name)
        {
        }

        /// <summary>
        /// Gets the name of the feature for a specific channel.
        /// </summary>
        /// <param name="channel">Channel for which the feature name should be returned.</param>
        /// <returns>Name of the feature.</returns>
        public abstract string GetFeatureName(int channel);

        /// <inheritdoc />
        public override ICustomFeatureDescriptor<T> CreateFromJson(string featureId, string name, string parameter, string version)
        {
            // Malformed JSON gives null instead of an exception, so callers must be ready for a
            // null descriptor.
            var parameterObject = ChannelFeatureParameter.FromJSON(parameter);
            if (parameterObject == null)
            {
                return null;
            }

            return CreateDescriptor(featureId, name, parameterObject);
        }

        /// <inheritdoc />
        public override ICustomFeatureDescriptor<T> CreateFromObject(string featureId, string name, object parameter)
        {
            // A parameter object of any other type yields null rather than a cast exception.
            var parameterObject = parameter as ChannelFeatureParameter;
            if (parameterObject == null)
            {
                return null;
            }

            return CreateDescriptor(featureId, name, parameterObject);
        }

        /// <inheritdoc />
        public abstract ICustomFeatureDescriptor<T> CreateDescriptor(string featureId, string name, ChannelFeatureParameter parsedParameter);
    }
}
