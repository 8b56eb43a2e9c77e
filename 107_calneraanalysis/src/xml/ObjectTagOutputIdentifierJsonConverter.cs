/*
 * Converts ObjectTagOutputIdentifier to and from a versioned JSON object. It uses the same v, id,
 * p, n and a properties as the channel converter, plus a color mode cm and a custom color c.
 * Reading needs v of at least 1 and passes null and false for the remaining constructor arguments.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using calnera.analysis.core;

namespace calnera.analysis.xml;

internal class ObjectTagOutputIdentifierJsonConverter : JsonConverter
{
  public override bool CanConvert(Type objectType)
  {
    // Only the exact ObjectTagOutputIdentifier type is handled.
    return objectType == typeof(ObjectTagOutputIdentifier);
  }

  public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
  {
    try
    {
      if ( JToken.ReadFrom(reader) is JObject jObject && jObject.Value<int>("v") >= 1 )
      {
        return new ObjectTagOutputIdentifier(
          jObject.Value<string>("id"),
          jObject.Value<string>("p"),
          jObject.Value<string>("n"),
          jObject.Value<bool>("a"),
          jObject.ColorModeValue("cm"),
          jObject.ColorValue("c"),
          null, null, null, false
        );
      }
    }
    catch ( Exception ) { }


    // A non-object token, a v below 1, or any failure while reading returns null instead of an
    // identifier.
    return null!;
  }

  public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
  {
    if ( value is ObjectTagOutputIdentifier identifier )
    {
      writer.WriteStartObject();

      writer.WriteInt("v", 1);

      writer.WriteString("id", identifier.Id);
      writer.WriteString("p", identifier.ParentId);
      writer.WriteString("n", identifier.Name);
      writer.WriteBool("a", identifier.IsActive);

      writer.WriteEnum("cm", identifier.ColorMode);
      // Written as an HTML color string, so any alpha value is lost when the color is read back.
      writer.WriteColor("c", identifier.CustomColor);

      writer.WriteEndObject();
    }
  }
}
