/*
 * Lets Json.NET store an int[] channel selection as a one-based semicolon list, so [0, 1, 4] is
 * written as "1;2;5"; on reading, ranges and commas are also accepted.
 */
using Newtonsoft.Json;
using System;

namespace calnera.analysis.impl
{
    public class ChannelRangeJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var selectedChannels = value as int[];
            writer.WriteValue(selectedChannels == null ? null : ChannelRangeConverter.ToOneBasedString(selectedChannels));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A token that is not a string, including JSON null, gives null here and so an empty
            // array.
            return ChannelRangeConverter.FromOneBasedString(reader.Value as string);
        }

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(int[]));
        }
    }
}
