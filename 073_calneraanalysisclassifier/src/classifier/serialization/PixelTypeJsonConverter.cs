/*
 * Writes PixelType values as fixed name strings and reads them back by exact match, so the JSON
 * does not depend on the enum's numeric values. On read, an unknown string or a token that is not
 * a string keeps the existing value. An enum value not in the table is written as "Invalid", which
 * then reads back as the existing value.
 */
using calnera.ImageAbstraction;
using Newtonsoft.Json;
using System;

namespace calnera.analysis.classifier.classifier.serialization
{
    public class PixelTypeJsonConverter : JsonConverter<PixelType>
    {
        /// <summary>
        /// Numbers and other tokens that are not strings give null here and fall through to the
        /// existing value.
        /// </summary>
        public override PixelType ReadJson(JsonReader reader, Type objectType, PixelType existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            string? enumValue = reader.Value as string;
            return enumValue switch
            {
                "UInt8" => PixelType.UInt8,
                "UInt16" => PixelType.UInt16,
                "UInt32" => PixelType.UInt32,
                "Float32" => PixelType.Float32,
                "Bgr24" => PixelType.Bgr24,
                "Bgr48" => PixelType.Bgr48,
                "Bgr96Float" => PixelType.Bgr96Float,
                "Bgra32" => PixelType.Bgra32,
                "Gray64ComplexFloat" => PixelType.Gray64ComplexFloat,
                "Bgr192ComplexFloat" => PixelType.Bgr192ComplexFloat,
                _ => existingValue
            };
        }

        public override void WriteJson(JsonWriter writer, PixelType value, JsonSerializer serializer)
        {

            // Each name here matches one entry in the read table, so every listed value survives a
            // write and read.
            string serializedEnum = value switch
            {
                PixelType.UInt8 => "UInt8",
                PixelType.UInt16 => "UInt16",
                PixelType.UInt32 => "UInt32",
                PixelType.Float32 => "Float32",
                PixelType.Bgr24 => "Bgr24",
                PixelType.Bgr48 => "Bgr48",
                PixelType.Bgr96Float => "Bgr96Float",
                PixelType.Bgra32 => "Bgra32",
                PixelType.Gray64ComplexFloat => "Gray64ComplexFloat",
                PixelType.Bgr192ComplexFloat => "Bgr192ComplexFloat",
                _ => "Invalid"
            };
            writer.WriteValue(serializedEnum);
        }
    }
}
