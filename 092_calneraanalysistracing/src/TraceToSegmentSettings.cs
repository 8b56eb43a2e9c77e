/*
 * Trace-to-segment conversion options, stored as public fields for Newtonsoft.Json, with
 * `CreateDefault` supplying the starting values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using calnera.analysis.tracing.traceToSegment;


class TraceToSegmentSettings
{
    /// <summary>
    /// Serializes the mode as its enum name rather than its number.
    /// </summary>
    [JsonConverter(converterType: typeof(StringEnumConverter))]
    public ConversionModes ConversionMode;

    public bool CreateGroups;

    public bool KeepLargestConnectedComponentOnly;

    public string ObjectNamePattern;

    public static TraceToSegmentSettings CreateDefault()
    {
        // Defaults: one segment per trace, no groups, and only the largest connected component
        // kept.
        return new TraceToSegmentSettings
        {
            ConversionMode = ConversionModes.OneSegmentPerTrace,
            CreateGroups = false,
            KeepLargestConnectedComponentOnly = true,
            ObjectNamePattern = "$n ($o)"
        };
    }
}
