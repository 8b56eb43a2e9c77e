/*
 * Converts identifiers to and from a compact JSON object holding a version v, id, parent p, name n
 * and active flag a. WriteJson always writes version 1; ReadJson accepts any object with v of at
 * least 1 and rebuilds a ChannelOutputIdentifier, passing null and false for the other constructor
 * arguments.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using calnera.analysis.core;

namespace calnera.analysis.xml;

internal class ChannelOutputIdentifierJsonConverter : JsonConverter
{
  public override bool CanConvert(Type objectType)
  {
    // Matches the exact OutputIdentifier type only, not types derived from it.
    return objectType == typeof(OutputIdentifier);
  }

  public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
  {
    try
    {
      if ( JToken.ReadFrom(reader) is JObject jObject && jObject.Value<int>("v") >= 1 )
      {
        return new ChannelOutputIdentifier(
          jObject.Value<string>("id"),
          jObject.Value<string>("p"),
          jObject.Value<string>("n"),
          jObject.Value<bool>("a"),
          null, null, null, false
        );
      }
    }
    catch ( Exception ) { }

    // A non-object token, a v below 1, or any exception thrown while reading all end here, so the
    // result is null rather than an error.
    return null!;
  }

  public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
  {
    // A value that is not an OutputIdentifier writes nothing at all.
    if ( value is OutputIdentifier identifier )
    {
      writer.WriteStartObject();

      writer.WriteInt("v", 1);

      writer.WriteString("id", identifier.Id);
      writer.WriteString("p", identifier.ParentId);
      writer.WriteString("n", identifier.Name);
      writer.WriteBool("a", identifier.IsActive);

      writer.WriteEndObject();
    }
  }
}
