using System.Collections;
using System.Collections.Generic;

namespace calnera.objectstore.features
{
    /// <summary>
    /// Mapping for features with integrated parameters.
    /// </summary>
    public class CustomFeatureMapping
    {
        /// <summary>
        /// Channel mapping.
        /// </summary>
        public IDictionary<int, int> ChannelMapping;

        /// <summary>
        /// Feature id mapping.
        /// </summary>
        public IDictionary<string, string> FeatureMapping;

        /// <summary>
        /// gets the mapped channel or returns the input value, when no mapping exists.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public int GetMappedChannel(int channel)
        {
            // A null dictionary or a missing key leaves the channel as it is; for example, with
            // the mapping {1: 3}, channel 1 becomes 3 and channel 2 stays 2.
            if (ChannelMapping != null && ChannelMapping.TryGetValue(channel, out var mappedChannel))
            {
                return mappedChannel;
            }

            return channel;
        }

        /// <summary>
        /// Gets the mapped feature id.
        /// </summary>
        /// <param name="featureId"></param>
        /// <returns></returns>
        public string GetMappedFeature(string featureId)
        {
            // An unmapped or null-mapped id passes through unchanged, so a partial mapping only
            // changes the ids it lists.
            if (FeatureMapping != null && FeatureMapping.TryGetValue(featureId, out var mappedFeature))
            {
                return mappedFeature;
            }

            return featureId;
        }
    }
}
