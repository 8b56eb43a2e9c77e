/*
 * Holds the JSON-serializable settings for a feature filter as an array of filter expression
 * parts. Mode and Comparison are written as enum names through StringEnumConverter. The
 * constructor preselects two parts: a type comparison, then a single-feature part with nothing
 * chosen yet.
 */
using System;

using calnera.objectstore.features;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace calnera.analysisoperations.filter
{
    /// <summary>
    /// Settings for a single feature filter expression
    /// </summary>
    [System.Reflection.Obfuscation]
    public class FeatureFilterSettingsPart
    {
        /// <summary>
        /// Stored as the member name rather than a number, so renaming a FeatureFilterMode or
        /// ComparisonMode member changes which saved JSON still loads.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public FeatureFilterMode Mode;
        public FeatureValueReference Feature1;
        public FeatureValueReference Feature2;
        [JsonConverter(typeof(StringEnumConverter))]
        public ComparisonMode Comparison;
        /// <summary>
        /// Numeric operands default to 0 when not set.
        /// </summary>
        public double CompareValue1 = 0;
        public double CompareValue2 = 0;
        public string CompareString;
    }

    /// <summary>
    /// The settings for a feature filter
    /// </summary>
    [System.Reflection.Obfuscation]
    public class FeatureFilterSettings
    {
        public FeatureFilterSettingsPart[] FilterParts;

        public FeatureFilterSettings()
        {
            // The default first part compares the feature referenced as
            // "calnera.analysis.features.type" at index 0 for equality with 0. The second part has
            // null features and an empty CompareString.
            FilterParts = new[] {
                new FeatureFilterSettingsPart() // first object type filter to be preselected
                {
                    Mode   = FeatureFilterMode.Type,
                    Comparison = ComparisonMode.EqualTo,
                    CompareValue1 = 0,
                    Feature1 = new FeatureValueReference("calnera.analysis.features.type", 0)
                },
                new FeatureFilterSettingsPart()
                {
                    Mode = FeatureFilterMode.SingleFeature,
                    Feature1 = null,
                    Feature2 = null,
                    Comparison = ComparisonMode.GreatherThan,
                    CompareValue1 = 0,
                    CompareValue2 = 0,
                    CompareString = string.Empty
                }
            };
        }
    }
}
