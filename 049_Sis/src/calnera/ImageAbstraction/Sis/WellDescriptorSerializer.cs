/*
 * Converts WellDescriptor values to and from JSON text using a custom Newtonsoft.Json converter.
 * The JSON holds a nested Position object with Field, Row, Column and optional ImageType and
 * ProjectionType, plus ScopeId and optional WellName, FieldName and PlateId at top level.
 * Projection names are stored as compact tokens and turned back into readable names on reading.
 * The static serializer wraps JsonConvert with this converter and defines the tag and name of the
 * metadata entries for wells and plates.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;


namespace calnera.ImageAbstraction.Sis
{
  // Define JSON Converter
  class WellDescriptorConverter : JsonConverter<WellDescriptor>
  {
    /// <summary>
    /// Stored tokens for the two known projections; any other projection string passes through
    /// unchanged in both directions.
    /// </summary>
    const string c_maxIntProjection = "MaxIntensityProjection";
    const string c_sumIntProjection = "SumIntensityProjection";

    public override WellDescriptor ReadJson(JsonReader reader, Type objectType,
                                            WellDescriptor existingValue, bool hasExistingValue,
                                            JsonSerializer serializer)
    {
      // The whole object is loaded first, so properties may appear in any order. A missing
      // Position keeps a default WellPos, and missing numeric position fields become 0. Missing
      // top-level strings fall back to existingValue, or to null when there is none.
      JObject jsonObject = JObject.Load(reader);

      WellPos wellPos = new(); // Default WellPos constructor
      JToken positionToken = jsonObject["Position"];

      if (positionToken != null)
      {
        wellPos.Field = positionToken["Field"]?.ToObject<int>() ?? 0;
        wellPos.Row = positionToken["Row"]?.ToObject<int>() ?? 0;
        wellPos.Column = positionToken["Column"]?.ToObject<int>() ?? 0;
        wellPos.ImageType = positionToken["ImageType"]?.ToString();

        string projectionString = positionToken["ProjectionType"]?.ToString();
        wellPos.ProjectionType = this.GetProjectionForSisValue(projectionString);
      }

      // Other fields default to existing values or null
      string imageId = jsonObject["ScopeId"]?.ToString() ?? existingValue?.ImageId;
      string wellName = jsonObject["WellName"]?.ToString() ?? existingValue?.WellName;
      string fieldName = jsonObject["FieldName"]?.ToString() ?? existingValue?.FieldName;
      string plateId = jsonObject["PlateId"]?.ToString() ?? existingValue?.PlateId;

      return new WellDescriptor(wellPos, imageId, wellName, fieldName, plateId);
    }

    /// <summary>
    /// Optional strings are written only when non-empty, so an empty WellName reads back as null;
    /// ScopeId is always written, even when null.
    /// </summary>
    public override void WriteJson(JsonWriter writer, WellDescriptor value, JsonSerializer serializer)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }

      writer.WriteStartObject();

      // Position
      writer.WritePropertyName("Position");
      writer.WriteStartObject();
      writer.WritePropertyName("Field");
      writer.WriteValue(value.Position.Field);
      writer.WritePropertyName("Row");
      writer.WriteValue(value.Position.Row);
      writer.WritePropertyName("Column");
      writer.WriteValue(value.Position.Column);

      // Conditional writes for nullable fields
      if (!string.IsNullOrEmpty(value.Position.ImageType))
      {
        writer.WritePropertyName("ImageType");
        writer.WriteValue(value.Position.ImageType);
      }

      if (!string.IsNullOrEmpty(value.Position.ProjectionType))
      {
        writer.WritePropertyName("ProjectionType");
        writer.WriteValue(this.GetSisValueForProjection(value.Position.ProjectionType));
      }

      writer.WriteEndObject(); // End Position

      // Top-level fields - ImageId is always written, others only when set
      writer.WritePropertyName("ScopeId");
      writer.WriteValue(value.ImageId);

      if (!string.IsNullOrEmpty(value.WellName))
      {
        writer.WritePropertyName("WellName");
        writer.WriteValue(value.WellName);
      }

      if (!string.IsNullOrEmpty(value.FieldName))
      {
        writer.WritePropertyName("FieldName");
        writer.WriteValue(value.FieldName);
      }

      if (!string.IsNullOrEmpty(value.PlateId))
      {
        writer.WritePropertyName("PlateId");
        writer.WriteValue(value.PlateId);
      }

      writer.WriteEndObject();
    }

    /// <summary>
    /// Matches the stored token exactly and case-sensitively, so "MaxIntensityProjection" becomes
    /// "Maximum Intensity Projection".
    /// </summary>
    private string GetProjectionForSisValue(string sisValue)
    {
      switch (sisValue)
      {
        case c_maxIntProjection:
          return "Maximum Intensity Projection";

        case c_sumIntProjection:
          return "Sum Intensity Projection";

        default:
          return sisValue;
      }
    }

    private string GetSisValueForProjection(string projection)
    {
      // Matches case-insensitively, so "MAXIMUM INTENSITY PROJECTION" is stored as
      // "MaxIntensityProjection" and reads back as "Maximum Intensity Projection". Unknown names
      // are stored as given.
      switch (projection.ToLower())
      {
        case "maximum intensity projection":
          return c_maxIntProjection;

        case "sum intensity projection":
          return c_sumIntProjection;

        default:
          return projection;
      }
    }
  }

  /// <summary>
  ///   Serializes a WellDescriptor object to its JSON string representation and back.
  ///   Handles nullable values correctly.
  /// </summary>
  public static class WellDescriptorSerializer
  {
    /// <summary>
    /// Tag carried by each per-well metadata entry; the container and SisWellUtils find wells by
    /// it.
    /// </summary>
    public static readonly string WELL_METADATA_TAG = "WellScope";
    /// <summary>
    /// Name of the single entry that holds the plate size text.
    /// </summary>
    public static readonly string WELL_PLATE_METADATA_TAG = "WellPlate";


    public static WellDescriptor DeserializeWellDescriptor(string jsonString)
    {
      // Parses one stored well entry; LoadWellPlate checks the result for null and validity before
      // using it.
      return JsonConvert.DeserializeObject<WellDescriptor>(jsonString, new WellDescriptorConverter());
    }

    public static string SerializeWellDescriptor(WellDescriptor wellDescriptor)
    {
      return JsonConvert.SerializeObject(wellDescriptor, new WellDescriptorConverter());
    }
  }
}
