using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;
using imagecore.metadata;
using Newtonsoft.Json;

namespace calnera.browser
{
    /// <summary>
    /// Keeps objects as JSON metadata entries of a document: one entry of a name per image
    /// (scope), or per plane and frame of an image.
    /// </summary>
    public static class MetadataJsonUtil
    {
        public static string serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T deserialize<T>(string json)
        {
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Stores the value as the entry of the name for the image, with the tags; with replace,
        /// the image's earlier entries of the name (not those of single planes) go.
        /// </summary>
        public static bool writeScopeMetadata(object value, string name, Document document, IImage5D scope, IEnumerable<string> tags, bool replace = true)
        {
            if (document == null || scope == null)
                return false;
            using (IMetadataStore store = document.CreateMetadataStore())
            {
                if (replace)
                    store.RemoveMetadata(Find(store, name, scope).Where(e => e.Region == null || !e.Region.HasPlanes).Select(e => e.Id).ToList());
                store.AddMetadata(new MetadataEntry
                {
                    Name = name,
                    StringValue = serialize(value),
                    Tags = tags?.ToArray() ?? new string[0],
                    Region = new MetadataRegion { ScopeId = scope.Id }
                });
            }
            return true;
        }

        /// <summary>Stores the value as the entry of the name for one plane of one frame, replacing an earlier one.</summary>
        public static bool writePlaneMetadata(object value, string name, Document document, IImage5D scope, int frame, int plane)
        {
            if (document == null || scope == null)
                return false;
            using (IMetadataStore store = document.CreateMetadataStore())
            {
                store.RemoveMetadata(FindPlane(store, name, scope, frame, plane).Select(e => e.Id).ToList());
                MetadataRegion region = new MetadataRegion { ScopeId = scope.Id };
                region.SetPlanes(plane, plane);
                region.SetTimepoints(frame, frame);
                store.AddMetadata(new MetadataEntry { Name = name, StringValue = serialize(value), Tags = new string[0], Region = region });
            }
            return true;
        }

        /// <summary>The value stored for the plane of the frame, or the default when there is none.</summary>
        public static T loadPlaneMetadataFromDocument<T>(Document document, string name, IImage5D scope, int plane, int frame)
        {
            if (document == null || scope == null)
                return default(T);
            using (IMetadataStore store = document.CreateMetadataStore())
            {
                MetadataEntry entry = FindPlane(store, name, scope, frame, plane).FirstOrDefault();
                return entry == null ? default(T) : deserialize<T>(entry.StringValue);
            }
        }

        /// <summary>Removes the entries of the name for the plane of the frame; false when there were none.</summary>
        public static bool removePlaneMetadata(string name, Document document, IImage5D scope, int frame, int plane)
        {
            if (document == null || scope == null)
                return false;
            using (IMetadataStore store = document.CreateMetadataStore())
            {
                List<long> ids = FindPlane(store, name, scope, frame, plane).Select(e => e.Id).ToList();
                if (ids.Count == 0)
                    return false;
                store.RemoveMetadata(ids);
                return true;
            }
        }

        private static MetadataEntry[] Find(IMetadataStore store, string name, IImage5D scope)
        {
            return store.Query(new MetadataQuery { Name = name, ScopeId = scope.Id, Parts = MetadataEntryParts.All });
        }

        private static IEnumerable<MetadataEntry> FindPlane(IMetadataStore store, string name, IImage5D scope, int frame, int plane)
        {
            return Find(store, name, scope).Where(e => e.Region != null
                && e.Region.HasPlanes && e.Region.Z1 == plane && e.Region.Z2 == plane
                && e.Region.HasTimepoints && e.Region.T1 == frame && e.Region.T2 == frame);
        }
    }
}
