using System;
using System.Collections.Generic;
using System.Threading;
using calnera.objectstore.features.aggregation.json;
using calnera.units;
using calnera.units.dimensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using calnera.objectstore.features.aggregation.columnTypes;
using System.Runtime.Versioning;

namespace calnera.objectstore.features.aggregation.json
{
    /// <summary>
    /// Writes a MeasureInfo as its Dimensions value only. Reading rebuilds it through
    /// DynamicMeasureInfo.Create, so the concrete MeasureInfo type is not kept across a round trip.
    /// </summary>
    public class MeasureInfoJsonConverter : JsonConverter<MeasureInfo>
    {
        public override MeasureInfo ReadJson(JsonReader reader, Type objectType, MeasureInfo existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var dimensions = serializer.Deserialize<Dimensions?>(reader);
            if (dimensions.HasValue)
            {
                return DynamicMeasureInfo.Create(dimensions.Value);
            }
            // A JSON null, or anything that yields no Dimensions, reads back as a null
            // MeasureInfo.
            return null;
        }
        public override void WriteJson(JsonWriter writer, MeasureInfo value, JsonSerializer serializer)
        {
            if (value is null)
            {
                writer.WriteNull();
            }
            else
            {
                serializer.Serialize(writer, value.Dimensions);
            }
        }
    }
}
