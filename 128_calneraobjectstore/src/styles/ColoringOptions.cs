/*
 * Stores per-mode settings for coloring objects and converts them to and from compact JSON with
 * short keys. Reading fills every field whose key is present. Writing emits the mode plus only the
 * fields that mode uses, so settings that belong to other modes come back as defaults after a
 * round trip. Two extension methods sort modes into those used only for tracks and those used only
 * for traces.
 */
using System;
using Newtonsoft.Json;

namespace calnera.objectstore.styles
{
    /// <summary>
    /// The converter decides the written shape, but ReadJson populates by the JsonProperty names
    /// below, so each name must stay equal to the matching key constant in the converter.
    /// </summary>
    [JsonConverter(typeof(DynamicColoringConverter))]
    public class DynamicColoringOptions
    {
        [JsonProperty("m")]
        public ObjectColoringMode Mode;
        [JsonProperty("c")]
        public int FixedColor;
        [JsonProperty("p")]
        public int ParentType;
        [JsonProperty("pname")]
        public string ParentNameFilter;
        [JsonProperty("ptags")]
        public string[] ParentTags;
        [JsonProperty("f")]
        public string FeatureId;
        [JsonProperty("fv")]
        public int ValueIndex;
        [JsonProperty("fmin")]
        public double MinValue;
        [JsonProperty("fmax")]
        public double MaxValue;
        [JsonProperty("g")]
        public Guid Gradient = Guid.Empty;
    }

    /// <summary>
    /// Writes only the fields that belong to the active mode, and reads back any field whose key
    /// appears.
    /// </summary>
    internal class DynamicColoringConverter : JsonConverter
    {
        /// <summary>
        /// These keys are used only by WriteJson. Each repeats the JsonProperty name of its field,
        /// and a mismatch would write a key that reading never maps back.
        /// </summary>
        internal const string Mode = "m";
        internal const string FixedColor = "c";
        internal const string ParentType = "p";
        internal const string ParentNameFilter = "pname";
        internal const string ParentTags = "ptags";
        internal const string FeatureId = "f";
        internal const string ValueIndex = "fv";
        internal const string MinValue = "fmin";
        internal const string MaxValue = "fmax";
        internal const string Gradient = "g";

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DynamicColoringOptions);
        }

        /// <summary>
        /// Creates a fresh instance and lets the serializer fill it by JsonProperty names, ignoring
        /// existingValue. Keys missing from the input leave the initializer or type default in
        /// place, for example ParentType 0 or Gradient Guid.Empty.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var result = new DynamicColoringOptions();
            serializer.Populate(reader, result);
            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            var data = value as DynamicColoringOptions;
            // A null or foreign value still produces an empty JSON object, because the start and
            // the end are written outside this check.
            if(data != null)
            {
                writer.WritePropertyName(Mode);
                writer.WriteValue(data.Mode);
                // Only Fixed, Parent and Feature add fields. Any other mode, including the
                // track-only and trace-only ones, is written as the mode key alone.
                switch ( data.Mode )
                {
                    case ObjectColoringMode.Fixed:
                        writer.WritePropertyName(FixedColor);
                        writer.WriteValue(data.FixedColor);
                        break;
                    case ObjectColoringMode.Parent:
                        // Zero is left out without loss, because reading a missing "p" yields 0
                        // again.
                        if(data.ParentType != 0)
                        {
                            writer.WritePropertyName(ParentType);
                            writer.WriteValue(data.ParentType);
                        }

                        // A null or empty filter is omitted, so both read back as null.
                        if ( !string.IsNullOrEmpty(data.ParentNameFilter) )
                        {
                            writer.WritePropertyName(ParentNameFilter);
                            writer.WriteValue(data.ParentNameFilter);
                        }

                        // Tags are written only when there is at least one, so a null array and an
                        // empty array both read back as null.
                        if(data.ParentTags != null && data.ParentTags.Length > 0)
                        {
                            writer.WritePropertyName(ParentTags);
                            writer.WriteStartArray();
                            foreach(var t in data.ParentTags)
                            {
                                writer.WriteValue(t);
                            }
                            writer.WriteEndArray();
                        }
                        break;
                    // Feature mode writes all five of its fields unconditionally, including zero
                    // bounds and the default gradient id.
                    case ObjectColoringMode.Feature:
                        writer.WritePropertyName(FeatureId);
                        writer.WriteValue(data.FeatureId);
                        writer.WritePropertyName(ValueIndex);
                        writer.WriteValue(data.ValueIndex);
                        writer.WritePropertyName(MinValue);
                        writer.WriteValue(data.MinValue);
                        writer.WritePropertyName(MaxValue);
                        writer.WriteValue(data.MaxValue);
                        writer.WritePropertyName(Gradient);
                        writer.WriteValue(data.Gradient);
                        break;
                }
            }

            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// No mode appears in both lists, so for any value at most one of these helpers returns true.
    /// </summary>
    public static class ObjectColoringModeExtensions
    {
        /// <summary>
        /// Determines if a ColoringOption is exclusive for tracks.
        /// </summary>
        /// <param name="mode">The <see cref="ObjectColoringMode"/> to check.</param>
        /// <returns>True, if the mode is exclusive to tracks; otherwise, false.</returns>
        public static bool IsTrackOnlyColorMode(this ObjectColoringMode mode)
        {
            switch (mode)
            {
                case ObjectColoringMode.TrackDivisionLevel:
                case ObjectColoringMode.TrackLength:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if a ColoringOption is exclusive for traces.
        /// </summary>
        /// <param name="mode">The <see cref="ObjectColoringMode"/> to check.</param>
        /// <returns>True, if the mode is exclusive to traces; otherwise, false.</returns>
        public static bool IsTraceOnlyColorMode(this ObjectColoringMode mode)
        {
            switch (mode)
            {
                case ObjectColoringMode.TraceLevel:
                case ObjectColoringMode.TraceDepth:
                case ObjectColoringMode.TraceLength:
                case ObjectColoringMode.TraceType:
                    return true;
            }
            return false;
        }
    }
}
