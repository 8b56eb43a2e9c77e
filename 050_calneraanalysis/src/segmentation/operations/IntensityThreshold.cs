/*
 * Holds per-component intensity thresholds as a map from pixel component to a number, and the set
 * of pixel components flagged for inversion, with JSON converters for both. Each type has a
 * `Value` shortcut for the `PixelTypeComponent.Value` component. The converters write that
 * single-component case in a compact form (a bare number or a bare boolean) and use an object or
 * array otherwise. Reading accepts both forms, and any unexpected or failing input yields an empty
 * instance instead of an exception.
 */
using calnera.ImageAbstraction;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.segmentation.operations
{
    [JsonConverter(typeof(IntensityThresholdJsonConverter))]
    public class IntensityThreshold : Dictionary<IPixelTypeComponent, double>
    {
        /// <summary>
        /// Builds a threshold of 1 for every component listed in
        /// `PixelTypeComponent.AllComponents`, not just `Value`.
        /// </summary>
        public static IntensityThreshold One()
        {
            var v = new IntensityThreshold();
            foreach (var c in PixelTypeComponent.AllComponents)
            {
                v[c] = 1;
            }
            return v;
        }

        /// <summary>
        /// NaN marks a component with no threshold, so callers can tell "unset" from 0 without a
        /// separate lookup.
        /// </summary>
        public double GetValueOrNaN(IPixelTypeComponent component)
        {
            if (TryGetValue(component, out double v))
            {
                return v;
            }

            return double.NaN;
        }

        public double Value
        {
            get => GetValueOrNaN(PixelTypeComponent.Value);
            set => this[PixelTypeComponent.Value] = value;
        }
    }

    /// <summary>
    /// Membership alone carries the flag: a component in the set counts as enabled, and any other
    /// component counts as disabled.
    /// </summary>
    [JsonConverter(typeof(IntensityThresholdInversionJsonConverter))]
    public class IntensityThresholdInversion : HashSet<IPixelTypeComponent>
    {
        public bool Value
        {
            get => Contains(PixelTypeComponent.Value);
            set => Set(PixelTypeComponent.Value, value);
        }

        /// <summary>
        /// Adding an existing member or removing an absent one has no effect, so `Set` can be
        /// called repeatedly with the same arguments.
        /// </summary>
        public void Set(IPixelTypeComponent component, bool enabled)
        {
            if (enabled)
            {
                Add(component);
            }
            else
            {
                Remove(component);
            }
        }
    }

    class IntensityThresholdJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(IntensityThreshold);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                var token = JToken.ReadFrom(reader);
                // Only a `Float` token takes the short form. A JSON integer such as `1` has type
                // `Integer`, so it reaches neither branch and ends in the empty result below.
                if (token.Type == JTokenType.Float)
                {
                    var v = token.Value<double>();

                    return new IntensityThreshold()
                    {
                        Value = v
                    };
                }
                else if (token is JObject jo)
                {
                    var v = new IntensityThreshold();
                    foreach (var p in jo.Properties())
                    {
                        // An unknown name throws here or at the value conversion below. The catch
                        // then discards any entries already read and returns an empty threshold.
                        var component = PixelTypeComponentSerializer.FromString(p.Name);
                        var cv = p.Value.Value<double>();
                        v[component] = cv;
                    }
                    return v;
                }
            }
            catch
            {
                // do not fail if the structure unexpectedly changed
                // simply create an empty one
            }

            return new IntensityThreshold();
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            if (value is IntensityThreshold component)
            {
                // Only a threshold whose single entry is `Value` is written as a bare number. For
                // example, {Value: 0.5} becomes `0.5`, while an empty threshold is written as
                // `{}`.
                if (component.Count == 1 && component.ContainsKey(PixelTypeComponent.Value))
                {
                    writer.WriteValue(component.Value);
                }
                else
                {
                    writer.WriteStartObject();
                    foreach (var kvp in component)
                    {
                        writer.WritePropertyName(PixelTypeComponentSerializer.ToString(kvp.Key));
                        writer.WriteValue(kvp.Value);
                    }
                    writer.WriteEndObject();
                }
            }
        }
    }

    class IntensityThresholdInversionJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(IntensityThresholdInversion);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                var token = JToken.ReadFrom(reader);
                // `true` reads as a set holding only `Value`, and `false` reads as an empty set.
                // These are the two cases `WriteJson` emits in short form.
                if (token.Type == JTokenType.Boolean)
                {
                    var v = token.Value<bool>();

                    return new IntensityThresholdInversion()
                    {
                        Value = v
                    };
                }
                else if (token is JArray ja)
                {
                    var v = new IntensityThresholdInversion();
                    foreach (var t in ja)
                    {
                        var component = PixelTypeComponentSerializer.FromString(t.Value<string>());
                        v.Add(component);
                    }

                    return v;
                }
            }
            catch
            {
                // do not fail if the structure unexpectedly changed
                // simply create an empty one
            }

            return new IntensityThresholdInversion();
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            if (value is IntensityThresholdInversion component)
            {
                // An empty set is written as `false` and the set {Value} as `true`. Any other set,
                // including a single non-Value component, is written as an array.
                if (component.Count == 0 || (component.Count == 1 && component.Value))
                {
                    writer.WriteValue(component.Value);
                }
                else
                {
                    writer.WriteStartArray();
                    // Sorting by `ShortName` makes the array order independent of hash set
                    // iteration order, so equal sets serialize identically.
                    foreach (var c in component.OrderBy(c => c.ShortName))
                    {
                        writer.WriteValue(PixelTypeComponentSerializer.ToString(c));
                    }

                    writer.WriteEndArray();
                }
            }
        }
    }
}
