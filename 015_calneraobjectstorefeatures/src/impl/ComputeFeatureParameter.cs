/*
 * Holds the saved settings of a compute feature: two feature ids, each with a value index, plus
 * the operation type. It is read from JSON, translated when saved under version "3.0", and can be
 * copied with remapped feature ids.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace calnera.objectstore.features.impl
{
    public record ComputeFeatureParameter : CustomFeatureParameter
    {
        public string FeatureA { get; set; }
        public int ValueA { get; set; }
        public string FeatureB { get; set; }
        public int ValueB { get; set; }
        public ComputeFeatureType Type { get; set; }

        /// <summary>
        /// Returns a new record through with and leaves this one unchanged. Only the two feature
        /// ids are remapped; value indexes and Type are copied as they are.
        /// </summary>
        public override CustomFeatureParameter ApplyMapping(CustomFeatureMapping mapping)
        {
            return this with
            {
                FeatureA = mapping.GetMappedFeature(FeatureA),
                FeatureB = mapping.GetMappedFeature(FeatureB)
            };
        }

        public static ComputeFeatureParameter FromJSON(string json, string version)
        {
            try
            {
                var parameter = JsonConvert.DeserializeObject<ComputeFeatureParameter>(json);

                // Each reference is translated on its own. Id and index are overwritten only when
                // translation reports success; otherwise the stored values stay.
                if (version == "3.0")
                {
                    var featureReference = new FeatureValueReference(parameter.FeatureA, parameter.ValueA);
                    if (FeatureVersionUpdater.TranslateFrom3_0To3_1(featureReference))
                    {
                        parameter.FeatureA = featureReference.FeatureId;
                        parameter.ValueA = featureReference.ValueIndex;
                    }

                    featureReference = new FeatureValueReference(parameter.FeatureB, parameter.ValueB);
                    if (FeatureVersionUpdater.TranslateFrom3_0To3_1(featureReference))
                    {
                        parameter.FeatureB = featureReference.FeatureId;
                        parameter.ValueB = featureReference.ValueIndex;
                    }
                }

                return parameter;
            }
            catch (Exception)
            {

            }

            // Reached when deserializing or translating threw, e.g. on malformed JSON, whose
            // exception is swallowed so the caller just gets null.
            return null;
        }
    }
}
