using Newtonsoft.Json;

namespace calnera.objectstore.features
{
    /// <summary>
    /// Parameter object for channel dependant features
    /// </summary>
    /// <seealso cref="CustomFeatureParameter" />
    public record ChannelFeatureParameter : CustomFeatureParameter
    {
        /// <summary>
        /// Gets or sets the channel.
        /// </summary>
        /// <value>
        /// The channel.
        /// </value>
        public int Channel { get; set; }

        /// <inheritdoc />
        public override CustomFeatureParameter ApplyMapping(CustomFeatureMapping mapping)
        {
            // Returns a copy through the with expression, leaving this record unchanged; a channel
            // with no mapping entry keeps its value.
            return this with { Channel = mapping.GetMappedChannel(Channel) };
        }

        /// <summary>
        /// Deserializes a parameter object from JSON.
        /// </summary>
        /// <param name="json">JSON string to deserialize the object from.</param>
        /// <returns>The deserialized ChannelFeatureParameter.</returns>
        public static ChannelFeatureParameter FromJSON(string json)
        {
            try
            {
                // Any deserialization exception is swallowed and becomes null, which
                // CreateFromJson treats as meaning no descriptor.
                return JsonConvert.DeserializeObject<ChannelFeatureParameter>(json);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
