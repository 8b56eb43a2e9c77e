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
    public class HcaSettingsConverter
    {
        public static string GetJsonSchema() { return calnera.objectstore.features.Properties.Resources.HCASettingsSchema; }
        public static HcaSettings Parse(string json)
        {
            HcaSettings settings = null;
            try
            {
                // Version starts as null so that JSON with no version property fails the check
                // below rather than keeping a constructor default.
                settings = new HcaSettings() { Version = null };
                // PopulateObject only sets the properties that appear in the JSON; all others keep
                // the values of the new instance.
                JsonConvert.PopulateObject(json, settings);
            }
            catch (Exception e)
            {
                // Any JSON error is rethrown as InvalidOperationException with the original as
                // inner exception, so callers catch a single type.
                throw new InvalidOperationException("Failed to parse HCA settings from JSON.", e);
            }
            if (settings is null) throw new InvalidOperationException("Failed to parse HCA settings from JSON.");
            // A distinct exception type lets callers tell well-formed settings with an unsupported
            // version apart from unreadable JSON.
            if (!IsValidVersion(settings.Version)) throw new NotSupportedException($"HCA settings version '{settings.Version}' is not supported.");
            return settings;
        }
        /// <summary>
        /// Never throws, and settings is never null on return. A failure yields a fresh default
        /// instance, except on a version mismatch.
        /// </summary>
        public static bool TryParse(string json, out HcaSettings settings)
        {
            // DeserializeObject would throw on null input, so null is turned into a plain false
            // result.
            if (json is null)
            {
                settings = new HcaSettings();
                return false;
            }
            HcaSettings result = null;
            try
            {
                // Unlike Parse, Version is not cleared beforehand, so JSON without a version
                // property keeps whatever HcaSettings' constructor assigns.
                result = JsonConvert.DeserializeObject<HcaSettings>(json);
            }
            catch (Exception)
            {
                settings = new HcaSettings();
                return false;
            }
            // The JSON literal "null" deserializes to null without throwing.
            if (result is null)
            {
                settings = new HcaSettings();
                return false;
            }
            if (!IsValidVersion(result.Version))
            {
                // The parsed object is still handed out so the caller can inspect or report the
                // unsupported version.
                settings = result;
                return false;
            }
            settings = result;
            return true;
        }
        public static string ToJson(HcaSettings settings)
        {
            return JsonConvert.SerializeObject(settings, Formatting.Indented);
        }
        /// <summary>
        /// Only major version 1 is accepted: "1.0" and "1.4.2" pass, while "2.0" fails.
        /// Version.TryParse needs at least major and minor, so "1" alone also fails, as do null and
        /// empty.
        /// </summary>
        private static bool IsValidVersion(string versionString)
        {
            return Version.TryParse(versionString, out var version) && version.Major == 1;
        }
    }
}
