/*
 * Maps a RegionMask to an object whose "data" property holds the binary form from
 * RegionMaskSerializer. A RegionMask3D becomes a "masks" array with one object per slice, each
 * holding "z" and "data". Newtonsoft writes the byte arrays as base64 strings, and the byte[]
 * casts in ReadJson decode them back.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace calnera.objectstore.regionmask
{
    class RegionMaskJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Only these exact types match; derived types are not claimed by this check.
            return objectType == typeof(RegionMask) || objectType == typeof(RegionMask3D);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null yields null; any parse or format error is reported as a
            // JsonSerializationException, so callers can tell a bad payload from a missing one.
            if (reader.TokenType == JsonToken.Null)
                return null;
            try
            {
                JObject jObject = JObject.Load(reader);
                if (objectType == typeof(RegionMask))
                {
                    return RegionMaskSerializer.ReadRegionMask((byte[])jObject.GetValue("data"));
                }
                else
                {
                    var regionMask3D = new RegionMask3D();
                    foreach (var item in (JArray)jObject.GetValue("masks"))
                    {
                        // A missing or null "z" is read as slice 0.
                        var z = ((int?)item["z"]).GetValueOrDefault();
                        var maskData = (byte[])item["data"];
                        var regionMask = RegionMaskSerializer.ReadRegionMask(maskData);
                        // A null "data" makes ReadRegionMask return null, so that entry is skipped
                        // rather than stored.
                        if (regionMask != null)
                            regionMask3D.Set(regionMask, z, true);
                    }
                    return regionMask3D;
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as the InnerException, so the underlying parse or
                // format error stays visible.
                throw new JsonSerializationException("Invalid region mask data.", ex);
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A value of neither type writes nothing at all.
            var rm = value as RegionMask;
            if (rm != null)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("data");
                writer.WriteValue(RegionMaskSerializer.WriteRegionMask(rm));
                writer.WriteEndObject();
            }
            else
            {
                var rm3d = value as RegionMask3D;
                if (rm3d != null)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("masks");

                    writer.WriteStartArray();
                    // Every z from Z1 to Z2 inclusive gets an entry, and each entry is written
                    // through GetRegionMask(z).
                    for (int z = rm3d.Z1; z <= rm3d.Z2; z++)
                    {
                        writer.WriteStartObject();
                        writer.WritePropertyName("z");
                        writer.WriteValue(z);
                        writer.WritePropertyName("data");
                        writer.WriteValue(RegionMaskSerializer.WriteRegionMask(rm3d.GetRegionMask(z)));
                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();
                    writer.WriteEndObject();
                }
            }
        }
    }
}
