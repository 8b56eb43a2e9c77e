/*
 * Stores WPF Color values in JSON as text: writing uses Color.ToString and reading parses the
 * token back with ColorConverter.ConvertFromString, so a color round-trips as a string.
 */
using System;
using System.Windows.Media;
using Newtonsoft.Json;

namespace DeepLearningTrainer
{
    /// <summary>
    /// Reads and writes colors as their string representation.
    /// </summary>
    internal class ColorJsonConverter : JsonConverter<Color>
    {
        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A token that is not a string becomes null before it is parsed.
            return (Color)ColorConverter.ConvertFromString(reader.Value as string);
        }

        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            string text = value.ToString();
            writer.WriteValue(text);
        }
    }
}
