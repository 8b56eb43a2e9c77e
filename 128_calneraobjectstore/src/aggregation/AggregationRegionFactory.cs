/*
 * Builds AggregationRegion records. The Region string is a JSON object holding a document, an
 * image ID and optionally bounds. The Data string is a JSON object of the given string pairs. The
 * property names are the constants AggregationRegionExtensions uses to read these values back, so
 * renaming one breaks reading of stored regions.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace calnera.objectstore.aggregation
{
    public static class AggregationRegionFactory
    {
        public const string PropertyDocument = "Document";
        public const string PropertyImageId = "ImageId";
        public const string PropertyBounds = "Bounds";

        public static AggregationRegion Create(AggregationRun run, string document, string imageId, IDictionary<string, string>? data = default)
        {
            // Data stays null when no dictionary is passed, and GetData then returns an empty
            // dictionary.
            return new AggregationRegion { Run = run, Region = CreateJSON(document, imageId), Data = CreateJSON(data) };
        }

        public static AggregationRegion Create(AggregationRun run, string document, string imageId, ObjectBounds bounds, IDictionary<string, string>? data = default)
        {
            return new AggregationRegion { Run = run, Region = CreateJSON(document, imageId, bounds), Data = CreateJSON(data) };
        }

        public static string CreateJSON(string document, string imageId)
        {
            JObject obj = new JObject();
            obj.Add(new JProperty(PropertyDocument, document));
            obj.Add(new JProperty(PropertyImageId, imageId));
            return obj.ToString();
        }

        public static string CreateJSON(string document, string imageId, ObjectBounds bounds)
        {
            JObject obj = new JObject();
            obj.Add(new JProperty(PropertyDocument, document));
            obj.Add(new JProperty(PropertyImageId, imageId));
            // Bounds are nested as a JSON object so that GetBounds can turn them back into
            // ObjectBounds with ToObject.
            obj.Add(new JProperty(PropertyBounds, JObject.FromObject(bounds)));
            return obj.ToString();
        }

        public static string? CreateJSON(IDictionary<string, string>? data)
        {
            if (data == null) { return null; }

            // Each key becomes a property name, so a dictionary mapping Count to 3 becomes an
            // object with a string property Count of 3.
            JObject obj = JObject.FromObject(data);
            return obj.ToString();
        }
    }
}
