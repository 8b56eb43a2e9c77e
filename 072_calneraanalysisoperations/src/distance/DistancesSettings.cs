/*
 * Holds the options of a distance analysis as plain properties for Newtonsoft.Json, with enums
 * written by name; unlike the other settings class it has separate distance and statistics feature
 * ids and names, source filtering, a target limit and an N-closest count.
 */
using calnera.analysisoperations.filter;
using calnera.objectstore.math;
using calnera.units;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Reflection;

#nullable enable

namespace calnera.analysisoperations.distance
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = false, Exclude = true)]
    class DistancesSettings
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public ComparisonMode FilterMode { get; set; }

        public bool FilterSources { get; set; }

        public bool SetLimitForTargets { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public SubjectReferenceRelation Relation { get; set; }

        public bool ExportMatrix { get; set; }

        public string? FilePath { get; set; }

        public string? DistanceFeatureId { get; set; }

        public string? StatisticsFeatureId { get; set; }

        public bool StoreStatistics { get; set; }

        /// <summary>
        /// Defaults span minus to plus ten micrometers, stored as the raw Value of a Length.
        /// </summary>
        public double MinDistance { get; set; } = -Length.Micrometers(10).Value;

        public double MaxDistance { get; set; } = +Length.Micrometers(10).Value;

        public bool OnlyClosestTarget { get; set; } = true;

        public int NClosestTargets { get; set; } = 3;

        public string? SourceShape { get; set; } = nameof(DistanceShape.BoundingBoxCenter);

        public string? TargetShape { get; set; } = nameof(DistanceShape.Geometry);

        public bool StoreDistances { get; set; } = true;

        /// <summary>
        /// Names default to an empty string rather than null, so a new instance holds no null here
        /// until something assigns one.
        /// </summary>
        public string? DistancesFeatureName { get; set; } = string.Empty;

        public string? StatisticsFeatureName { get; set; } = string.Empty;
    }
}
