/*
 * Converts InputId to and from a small versioned JSON object with v, id and an optional comp.
 * Reading never throws; on any problem it returns null.
 */
using System;

using calnera.ImageAbstraction;
using calnera.analysis.core;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace calnera.analysis.xml {
    internal class InputIdJsonConverter : JsonConverter {
        public override bool CanConvert(Type objectType) {
            return objectType == typeof(InputId);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            try {
                var jtoken = JToken.ReadFrom(reader);
                // A non-object token, or an object whose v is below 1, falls through to null.
                // Exceptions raised while parsing end up there too.
                if (jtoken is JObject jobj && jobj.Value<int>("v") >= 1) {
                    var comp = PixelTypeComponentSerializer.FromString(jobj.Value<string>("comp"));
                    return new InputId(jobj.Value<string>("id"), comp);
                }
            } catch {
                // ignore it - just return null.
            }
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            if (value is InputId id) {
                writer.WriteStartObject();

                writer.WriteInt("v", 1);
                writer.WriteString("id", id.Id);

                // When IsValue() is true the comp field is omitted, so ReadJson later reads comp
                // as null and passes that to FromString.
                if (!id.Component.IsValue()) {  // reduce clutter
                    writer.WriteString("comp", PixelTypeComponentSerializer.ToString(id.Component));
                }

                writer.WriteEndObject();
            }
        }
    }
}
