using Newtonsoft.Json;

namespace calnera.objectstore.features
{
    /// <summary>
    /// Base type for feature parameters of custom features with integrated parameters
    /// </summary>
    public abstract record CustomFeatureParameter
    {
        /// <summary>
        /// When implemented, this method should return a copy of itself with the provided
        /// feature ids adapted to the provided mapping.
        /// </summary>
        /// <param name="mapping">The mapping to apply.</param>
        /// <returns>The adapted parameters.</returns>
        public abstract CustomFeatureParameter ApplyMapping(CustomFeatureMapping mapping);

        /// <summary>
        /// Serializes this parameter object to JSON.
        /// </summary>
        /// <returns>The JSON string of this parameter object.</returns>
        public string ToJSON()
        {
            // Serializes the runtime type, so the fields of the derived record, such as Channel,
            // are included.
            return JsonConvert.SerializeObject(this);
        }
    }
}
