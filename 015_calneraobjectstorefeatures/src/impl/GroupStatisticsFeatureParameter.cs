/*
 * Holds the saved settings of a group statistics feature: base feature id, value index, tag,
 * subgroup flag and optional object type. It is read from JSON, translated from version "3.0", and
 * copied with a remapped feature id.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace calnera.objectstore.features.impl
{
    public record GroupStatisticsFeatureParameter : CustomFeatureParameter
    {
        public string FeatureId { get; set; }
        public int Value { get; set; }
        public string Tag { get; set; }
        public bool Subgroups { get; set; }
        public int? ObjectType { get; set; }

        /// <summary>
        /// Only FeatureId is remapped; Value, Tag, Subgroups and ObjectType are copied unchanged
        /// into the new record.
        /// </summary>
        public override CustomFeatureParameter ApplyMapping(CustomFeatureMapping mapping)
        {
            return this with
            {
                FeatureId = mapping.GetMappedFeature(FeatureId)
            };
        }

        public static GroupStatisticsFeatureParameter FromJSON(string json, string version)
        {
            try
            {
                var parameter = JsonConvert.DeserializeObject<GroupStatisticsFeatureParameter>(json);

                // Id and index are replaced only when translation reports success.
                if(version == "3.0")
                {
                    var featureReference = new FeatureValueReference(parameter.FeatureId, parameter.Value);
                    if(FeatureVersionUpdater.TranslateFrom3_0To3_1(featureReference))
                    {
                        parameter.FeatureId = featureReference.FeatureId;
                        parameter.Value = featureReference.ValueIndex;
                    }
                }

                return parameter;
            }
            catch (Exception)
            {

            }

            // Reached only after an exception was swallowed, e.g. from malformed JSON.
            return null;
        }
    }
}
