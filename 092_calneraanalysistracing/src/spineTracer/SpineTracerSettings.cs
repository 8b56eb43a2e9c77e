/*
 * Holds the user-facing spine tracing settings for JSON serialisation; CreateDefault fills in the
 * preferences' object name pattern and fixed defaults.
 */
using Newtonsoft.Json.Converters;
using System.Text.Json.Serialization;
using calnera.analysis.utils;

// using static calnera.analysis.preferences.AnalysisPreferences.categories.operation; // a class this code base lacks; nothing of it is used

namespace calnera.analysis.tracing.spineTracer {
    public class SpineTracerSettings {
        public string ObjectNamePattern { get; set; }
        /// <summary>
        /// System.Text.Json writes the method as its enum member name rather than its number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public SpineTracingMethods SpineTracingMethod { get; set; }
        public double HeadThreshold { get; set; }
        public double MaxSpineLength { get; set; }
        public double MaxOverlap { get; set; }
        public bool HeadSizeFilterActive { get; set; }
        /// <summary>
        /// The initializer keeps the range non-null when deserialised JSON omits it.
        /// </summary>
        public UnitRangeSetting HeadSizeFilterRange { get; set; } = new UnitRangeSetting();
        /// <summary>
        /// The head size filter starts off, with a range of 0 to 2 in biomedical units.
        /// </summary>
        public static SpineTracerSettings CreateDefault() {
            return new SpineTracerSettings() {
                ObjectNamePattern = calnera.analysis.preferences.AnalysisPreferences.Get().ObjectNamePattern,
                SpineTracingMethod = SpineTracingMethods.AIAssisted,
                HeadThreshold = 0.7,
                MaxSpineLength = 2,
                MaxOverlap = 1,

                HeadSizeFilterActive = false,
                HeadSizeFilterRange = new UnitRangeSetting() { Type = UnitType.BIOMEDICAL, LowerValue = 0, UpperValue = 2 }
            };
        }
    }
}
