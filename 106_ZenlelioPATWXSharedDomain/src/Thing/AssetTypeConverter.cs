/*
 * Writes an AssetType as its Description text and reads it back through
 * AssetTypeHelper.FromString, so a round trip changes only LSM, which comes back as LSM800.
 */
using Newtonsoft.Json;
using System;
using Zenlelio.PA.TWX.Shared.Domain.Helpers;
using Zenlelio.PA.Toolkit.Common.Extensions;
using Zenlelio.PA.TWX.Shared.Domain.Thing;

namespace Zenlelio.PA.TWX.Shared.Domain.Thing
{
    public class AssetTypeConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            var type = (AssetType)value;
            writer.WriteValue(type.GetDescriptionValue());
        }

        /// <summary>
        /// Casts the token to string, so a non-string token fails the cast and a JSON null reaches
        /// FromString as null.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            return AssetTypeHelper.FromString((string)reader.Value);
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
