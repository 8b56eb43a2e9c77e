using calnera.ImageExport;
using calnera.ObjectLabelImageConversion;
using calnera.analysis.core;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System;
using System.Linq;
using System.Reflection;

namespace calnera.analysisoperations.labelimage
{
    /// <summary>
    /// Settings for the label image export
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    class ExportLabelImageSettings
    {
        /// <summary>
        /// The path to the output file
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Determines the handling of overlapping objects.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ConversionMode ConversionMode { get; set; }

        /// <summary>
        /// Whether empty zero planes should be skipped.
        /// </summary>
        public bool SkipEmptyPlanes { get; set; }

        /// <summary>
        /// The file format.
        /// </summary>
        [JsonConverter(typeof(FileFormatConverter))]
        public FileFormat FileFormat { get; set; }
    }

    /// <summary>
    /// Stores a FileFormat as its Id string so saved settings hold only the id, not the format
    /// object.
    /// </summary>
    internal class FileFormatConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            FileFormat ff = (FileFormat)value;
            // A null format is written as a JSON null.
            writer.WriteValue(ff?.Id);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A non-string token, such as null, yields a null id, which matches no format and so
            // resolves to TIFF.
            string json = reader.Value as string;
            // Unknown ids resolve to TIFF, matching the operation's own fallback, so old or edited
            // settings still load.
            return ExportLabelImageOperation.FileFormats.FirstOrDefault(ff => ff.Id == json) ?? ExportLabelImageOperation.FileFormats[1];
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(FileFormat);
        }
    }
}
