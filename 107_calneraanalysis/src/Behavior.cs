/*
 * Keeps optional behavior switches as a string-to-string map that round-trips through JSON, and
 * exposes the chosen values through static properties. Callers parse stored JSON with FromJson,
 * pass the map to ResetBehaviors, then read the properties.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace calnera.analysis {
    public class BehaviorInfo {
        public required string Name { get; init; }
        public required string Description { get; init; }
        public required IReadOnlyList<BehaviorOption> Options { get; init; }
        public BehaviorOption Active { get; set; }
    }
     
    public static class BehaviorJsonConverter {
        //if there is an error return empty dict, behaviors are not that important and they are nullable, 
        //so we don't want to break the whole system because of a malformed json
        public static Dictionary<string, string> FromJson(string json) {
            if (string.IsNullOrEmpty(json))
                return new Dictionary<string, string>();
            try
            {
                var dict = new Dictionary<string, string>();
                var obj = JObject.Parse(json);
                foreach (var p in obj.Properties())
                {
                    // The explicit cast gives null for a JSON null, which is skipped. A nested
                    // object or array makes the cast throw, so one such value discards the whole
                    // map through the catch below.
                    var value = (string)p.Value;
                    if (value != null)
                        dict[p.Name] = value;
                }
                return dict;
            }
            catch
            {
                return new Dictionary<string, string>();
            }
        }
        public static string ToJson(Dictionary<string, string> behaviors) {
            // A null map serializes to the text null. FromJson reads that back as an empty map,
            // because it is not a JSON object.
            return JsonConvert.SerializeObject(behaviors);
        }
    }

    public record BehaviorOption {
        public required string Value { get; init; }  
        public string Migration { get; init; }
    }
    public static class BehaviorSettings
    {
        public const string INFERENCESETTINGS_4_3 = "4.3"; 
        public const string INFERENCESETTINGS_4_4 = "4.4"; 
        public const string DISTANCEMATRIXCALCULATOR_CALCULATESTATISTICS_4_5 = "4.5"; 

        public static string InferenceSessionSettings { get; set; } = null;
        public static string DistanceMatrixCalculator_CalculateStatistics { get; set; } = null;

        /// <summary>
        /// Both properties are overwritten on every call. A key absent from the map sets its
        /// property back to null instead of keeping an earlier value.
        /// </summary>
        public static void ResetBehaviors(IDictionary<string, string> behaviors) {
            InferenceSessionSettings = GetBehaviorValue(behaviors, "InferenceSessionSettings");
            DistanceMatrixCalculator_CalculateStatistics = GetBehaviorValue(behaviors, "DistanceMatrixCalculator_CalculateStatistics");
        }

        internal static string GetBehaviorValue(IDictionary<string, string> behaviors, string behaviorName = "")
        {
            // The lookup uses the dictionary's own comparer; maps built by FromJson match keys
            // case-sensitively.
            if (!behaviors.TryGetValue(behaviorName, out var value)) return null;
            return value;
        }
    }
}
