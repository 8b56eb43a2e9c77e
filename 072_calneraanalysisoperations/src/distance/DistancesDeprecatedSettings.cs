/*
 * Holds distance-analysis options as plain properties that Newtonsoft.Json reads and writes, with
 * the two enums written as member names instead of numbers; initializer defaults stay in place for
 * any property the JSON leaves out.
 */
using calnera.analysisoperations.filter;
using calnera.objectstore.math;
using calnera.units;
using Newtonsoft.Json;
using System.Reflection;

#nullable enable

namespace calnera.analysisoperations.distance
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = false, Exclude = true)]
    class DistancesDeprecatedSettings
    {
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ComparisonMode FilterMode { get; set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SubjectReferenceRelation Relation { get; set; }

        public bool CreateGroups { get; set; }

        public bool ExportMatrix { get; set; }

        public string? FilePath { get; set; }

        public string? FeatureId { get; set; }

        /// <summary>
        /// Defaults give a window symmetric around zero, ten micrometers either way, kept as the
        /// raw Value of a Length so the JSON holds a plain number.
        /// </summary>
        public double MinDistance { get; set; } = -Length.Micrometers(10).Value;

        public double MaxDistance { get; set; } = +Length.Micrometers(10).Value;

        public bool LimitToClosest { get; set; } = true;

        /// <summary>
        /// Shapes default to DistanceShape member names held as strings, not as enum values.
        /// </summary>
        public string? SubjectShape { get; set; } = nameof(DistanceShape.BoundingBoxCenter);

        public string? ReferenceShape { get; set; } = nameof(DistanceShape.Geometry);

        public bool AddReferenceToGroup { get; set; } = true;

        public bool StoreFeature { get; set; } = true;
    }
}
