/*
 * Maps the ColumnType enum to fixed short strings when writing JSON and maps those strings back
 * when reading, so settings files hold values such as "feature" and "meta" instead of the enum
 * member names. Both directions throw on anything outside the four known cases.
 */
using Newtonsoft.Json;
using System;

namespace calnera.objectstore.features.aggregation.json;

/// <summary>
/// JSON Converter for the  <see cref="ColumnType"/> to only allow short forms of the column types in the output files.
/// </summary>
public class ColumnTypeJsonConverter : JsonConverter<ColumnType>
{
    private const string Metadata = "meta";
    private const string ObjectFeature = "feature";
    private const string ObjectCount = "count";
    private const string Calculation = "calculation";

    public override void WriteJson(
        JsonWriter writer,
        ColumnType value,
        JsonSerializer serializer)
    {
        // An enum value outside the four mapped members, such as a cast integer, throws instead of
        // writing a string that could not be read back.
        string aggregationValue = value switch
        {
            ColumnType.Metadata => Metadata,
            ColumnType.ObjectFeature => ObjectFeature,
            ColumnType.ObjectCount => ObjectCount,
            ColumnType.Calculation => Calculation,
            _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
        };
        writer.WriteValue(aggregationValue);
    }

    public override ColumnType ReadJson(
        JsonReader reader,
        Type objectType,
        ColumnType existingValue,
        bool hasExistingValue,
        JsonSerializer serializer)
    {
        // A null token gives a null string here, which matches no case and ends in the
        // serialization exception. Matching is case-sensitive, so "Feature" is rejected as well.
        var enumString = reader.Value?.ToString()!;

        return enumString switch
        {
            Metadata => ColumnType.Metadata,
            ObjectFeature => ColumnType.ObjectFeature,
            ObjectCount => ColumnType.ObjectCount,
            Calculation => ColumnType.Calculation,
            _ => throw new JsonSerializationException($"Unknown ColumnType value: {enumString}"),
        };
    }
}
