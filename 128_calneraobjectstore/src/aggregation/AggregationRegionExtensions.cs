using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace calnera.objectstore.aggregation
{
    public static class AggregationRegionExtensions
    {
        /// <summary>
        /// Returns null for an empty region, malformed JSON or a missing Bounds property. Parse
        /// errors are swallowed.
        /// </summary>
        public static ObjectBounds? GetBounds(this AggregationRegion region)
        {
            if (string.IsNullOrEmpty(region.Region)) { return null; }

            try
            {
                return JObject.Parse(region.Region)
                    .Property(AggregationRegionFactory.PropertyBounds)?.Value?.ToObject<ObjectBounds>();
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Convenience method to get the document from the region data (JSON format).
        /// </summary>
        public static string? GetDocument(this AggregationRegion region)
        {
            return GetJsonProperty(region.Region, AggregationRegionFactory.PropertyDocument);
        }

        /// <summary>
        /// Convenience method to get the image ID from the region data (JSON format).
        /// </summary>
        public static string? GetImageId(this AggregationRegion region)
        {
            return GetJsonProperty(region.Region, AggregationRegionFactory.PropertyImageId);
        }

        /// <summary>
        /// Gets the data for a region as a dictionary. Convenience method for users who want to get the data as a dictionary instead of the
        /// JSON format stored in the database.
        /// </summary>
        public static Dictionary<string, string> GetData(this AggregationRegion region)
        {
            if (string.IsNullOrEmpty(region.Data))
            {
                return new Dictionary<string, string>();
            }

            try
            {
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(region.Data) ?? new Dictionary<string, string>();
            }
            catch
            {
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Gets a specific data value for a region by key. Convenience method for users who want to get a specific data value instead of the entire data as a dictionary.
        /// </summary>
        public static string? GetData(this AggregationRegion region, string key)
        {
            return GetJsonProperty(region.Data, key);
        }

        /// <summary>
        /// Any value is returned as its JToken text. Objects therefore come back as JSON text, and
        /// a JSON null comes back as an empty string.
        /// </summary>
        private static string? GetJsonProperty(string? json, string propertyName)
        {
            if (string.IsNullOrEmpty(json)) { return null; }

            try
            {
                // Property lookup is case-sensitive, so keys must match those used when writing.
                return JObject.Parse(json).Property(propertyName)?.Value.ToString();
            }
            catch { }
            return null;
        }
    }
}
