/*
 * Serializable settings of a formula feature: the formula text, its result dimensions, and the
 * feature members bound to its parameter names.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace calnera.objectstore.features.impl
{
    public record MathFeatureParameter : CustomFeatureParameter
    {
        public required string Formula { get; init; }
        public required int DimensionLength { get; init; }
        public required int DimensionTime { get; init; }
        public required MathFeatureMemberReference[] Features { get; init; }

        /// <summary>
        /// Returns a copy with each referenced descriptor id passed through the mapping; parameter
        /// names and member names are kept.
        /// </summary>
        public override CustomFeatureParameter ApplyMapping(CustomFeatureMapping mapping)
        {
            return this with { Features = Features.Select(feat => new MathFeatureMemberReference(feat.Parameter, mapping.GetMappedFeature(feat.FeatureDescriptorId), feat.FeatureMemberName)).ToArray() };
        }

        /// <summary>
        /// Any deserialization exception yields null instead of propagating.
        /// </summary>
        public static MathFeatureParameter? FromJSON(string json, string version)
        {
            try
            {
                return JsonConvert.DeserializeObject<MathFeatureParameter>(json);
            }
            catch (Exception)
            { }
            return null;
        }
    }
}
