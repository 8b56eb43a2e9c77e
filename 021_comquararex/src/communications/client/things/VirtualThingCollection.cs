/*
 * Keeps a set of things keyed by name and converts it to and from a JSON object with one member
 * per thing. getBindingNames collects the address each thing is bound under, sorted, for callers
 * that need the whole list at once.
 */
using com.quararex.common.utils;
using com.quararex.types.collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace com.quararex.communications.client.things
{
    public class VirtualThingCollection : NamedObjectCollection<VirtualThing>
    {
        public static VirtualThingCollection fromJSON(object obj)
        {
            JObject jObject = (JObject)obj;

            VirtualThingCollection collection = new VirtualThingCollection();

            // Each member value must be a JObject. The thing built from it is keyed by its own
            // getName, not by the member's key.
            foreach (var kvp in jObject)
            {
                VirtualThing value = VirtualThing.fromJSON((JObject)kvp.Value);
                collection.Add(value.getName(), value);
            }

            return collection;
        }

        public JObject toJSON()
        {
            JObject collectionJson = JSONUtilities.createJSON();
            foreach (var value in this.Values)
            {
                // Each thing's name becomes the member key, and the thing's own toJSON output
                // becomes the member value.
                collectionJson.Add(value.getName(), value.toJSON());
            }
            return collectionJson;
        }

        /// <summary>
        /// Returns the lists of binding names within this collection
        /// </summary>
        /// <returns></returns>
        public List<string> getBindingNames()
        {
            // The list is sorted, so two calls on the same contents return the same order whatever
            // order the collection itself iterates in.
            List<string> names = new List<string>();
            foreach (VirtualThing thing in this.Values)
            {
                names.Add(thing.getBindingName());
            }
            names.Sort();
            return names;
        }
    }
}
