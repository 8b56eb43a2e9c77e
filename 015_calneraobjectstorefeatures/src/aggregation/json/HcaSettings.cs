using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Diagnostics.CodeAnalysis;

namespace calnera.objectstore.features.aggregation.json;

/// <summary>
/// Root of the settings file. Columns is left out of the JSON when null, so a file without columns
/// reads back with Columns null rather than an empty array.
/// </summary>
public record HcaSettings
{
    public HcaSettings()
    {
        // A new instance starts at "1.0", and deserialization overwrites this only when the file
        // has its own Version.
        Version = "1.0";
    }

    /// <summary>
    /// Nothing in these files reads Version, so changing its value has no effect on how columns are
    /// read.
    /// </summary>
    public string Version { get; set; }

    /// <summary>
    /// Null entries in this array are skipped by ToAggregationDataColumns rather than failing the
    /// whole file.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ColumnDefinition[]? Columns { get; set; }
}

/// <summary>
/// One record carries the fields of every column type, and only the fields for its Type are read.
/// Null fields are left out of the JSON so each column writes only what it uses.
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
public record ColumnDefinition
{
    /// <summary>
    /// The  <see cref="ColumnType"/> for the hca column to specify what data should be added
    /// </summary>
    [JsonConverter(typeof(ColumnTypeJsonConverter))]
    public ColumnType Type { get; set; }

    /// <summary>
    /// The name of the column, that is shown and used in the hca data.
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// The object tag name for which the features should be aggregated. Only set for ObjectFeature and ObjectCount
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ObjectTagInfo? Tag { get; set; }

    /// <summary>
    /// The object feature identifier, only set for ObjectFeature
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? FeatureId { get; set; }

    /// <summary>
    /// The object feature value, only set for ObjectFeature
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? FeatureValue { get; set; }

    /// <summary>
    /// The unit of the feature value, only set for ObjectFeature
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    [JsonConverter(typeof(MeasureInfoJsonConverter))]
    public calnera.units.MeasureInfo? FeatureUnit { get; set; }

    /// <summary>
    /// The aggregation method, that should be applied. Only set for ObjectFeature
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    [JsonConverter(typeof(StringEnumConverter))]
    public AggregationValue? Aggregation { get; set; }

    /// <summary>
    /// The calculation formula that should be applied to the  <see cref="ColumnA"/> and <see cref="ColumnB"/>
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    [JsonConverter(typeof(StringEnumConverter))]
    public CalculationFormula? Formula { get; set; }

    /// <summary>
    /// The fist parent column
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? ColumnA { get; set; }

    /// <summary>
    /// The second parent column
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? ColumnB { get; set; }

    /// <summary>
    /// The gradient that should be applied to the data based on feature / count values
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public GradientInfo? Gradient { get; set; }

    /// <summary>
    /// The range for the gradient - allows to set a min, max, or use the automatic values
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public GradientRange? Range { get; set; }

    /// <summary>
    /// Key for metadata type columns, is ignored for other column types
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Key { get; set; }

    /// <summary>
    /// Summary for a simple object count column. No other data is needed.
    /// </summary>
    /// <param name="name">The name of the column used in Excel / CSV / JSON files</param>
    /// <param name="tagInfo">The object tag information, for which the count should be used</param>
    /// <param name="range">The range of the data, either fixed or from automatic calculation</param>
    /// <param name="gradient">The gradient that should be used to show the count data in excel</param>
    /// <returns>An instance of the A configuration for the aggregation column to add</returns>
    public static ColumnDefinition CreateCountColumn(string name, ObjectTagInfo tagInfo, GradientRange? range,
        GradientInfo? gradient)
    {
        // Count columns carry no feature or aggregation. The converter always counts the "id"/"Id"
        // feature for them, so setting FeatureId here would be ignored.
        return new ColumnDefinition
        {
            Name = name,
            Type = ColumnType.ObjectCount,
            Tag = tagInfo,
            Range = range,
            Gradient = gradient,
        };
    }

    /// <summary>
    /// Summary for a  feature column containing useful values.
    /// </summary>
    /// <param name="columnName">The name of the column</param>
    /// <param name="tagInfo">The tag name for the selected features</param>
    /// <param name="featureId">The feature ID</param>
    /// <param name="featureValue">The feature value</param>
    /// <param name="featureUnit">The unit. If null, "no unit" will be used</param>
    /// <param name="aggregation">The selected aggregation method<see cref="AggregationValue"/></param>
    /// <param name="range">The range for the gradient, either automatic or fixed values</param>
    /// <param name="gradient">The gradient</param>
    /// <returns>An instance of the A configuration for the aggregation column to add</returns>
    public static ColumnDefinition CreateFeatureColumn(string columnName, ObjectTagInfo? tagInfo, string? featureId,
        string? featureValue, calnera.units.MeasureInfo? featureUnit, AggregationValue aggregation, 
        GradientRange? range, GradientInfo? gradient)
    {
        // Aggregation is not nullable in this signature, so columns built here always pass the
        // converter's Aggregation check. They are still dropped if tagInfo, tagInfo.Name,
        // featureId or featureValue is null.
        return new ColumnDefinition
        {
            Name = columnName,
            Type = ColumnType.ObjectFeature,
            Tag = tagInfo,
            FeatureId = featureId,
            FeatureValue = featureValue,
            FeatureUnit = featureUnit,
            Aggregation = aggregation,
            Range = range,
            Gradient = gradient,
        };
    }

    /// <summary>
    /// Summary for a metadata column
    /// </summary>
    /// <param name="name">The name of the column used in Excel / CSV / JSON files</param>
    /// <param name="key">The metadata key to use</param>
    /// <returns>An instance of the A configuration for the metadata column to add</returns>
    public static ColumnDefinition CreateMetadataColumn(string name, string key)
    {
        // Metadata columns have no Range or Gradient, and the converter never reads either for
        // this type.
        return new ColumnDefinition
        {
            Name = name,
            Type = ColumnType.Metadata,
            Key = key,
        };
    }

    /// <summary>
    /// Summary for a calculation column
    /// </summary>
    /// <param name="name">The name of the column</param>
    /// <param name="formula">The formula that should be used</param>
    /// <param name="columnA">The column name for column A</param>
    /// <param name="columnB">The column name for column B</param>
    /// <param name="gradientRange">The range for the gradient</param>
    /// <param name="gradientInfo">The gradient that should be used</param>
    /// <returns>An instance of the A configuration for the calculation column to add</returns>
    public static ColumnDefinition CreateCalculationColumn(string name, CalculationFormula formula, string columnA,
        string columnB, GradientRange? gradientRange, GradientInfo? gradientInfo)
    {
        // ColumnA and ColumnB hold column names, and nothing here checks that those columns exist.
        return new ColumnDefinition
        {
            Name = name,
            Type = ColumnType.Calculation,
            Formula = formula,
            ColumnA = columnA,
            ColumnB = columnB,
            Range = gradientRange,
            Gradient = gradientInfo,
        };
    }
}
