using System;
using com.quararex.common.utils;
using com.quararex.types.collections;
using Newtonsoft.Json.Linq;

namespace com.quararex.metadata.collections
{
    /// <summary>
    /// Represents a collection of named data shape definition objects.
    /// </summary>
    public class DataShapeDefinitionCollection : NamedObjectCollection<DataShapeDefinition>
    {
        /// <summary>
        /// Creates an instance based on the serialized form.
        /// </summary>
        /// <param name="obj">The serialized form.</param>
        public static DataShapeDefinitionCollection fromJSON(Object obj)
        {
            
            // The argument must be a JObject; each member value must also be an object or the cast
            // throws.
            JObject element = (JObject)obj;
            DataShapeDefinitionCollection retVal = new DataShapeDefinitionCollection();
            foreach (var i in element)
            {
                DataShapeDefinition definition = DataShapeDefinition.fromJSON((JObject)i.Value);
                // Entries are keyed by the JSON member name, not by the name inside the shape.
                retVal.Add(i.Key, definition);
            }
            return retVal;
        }

        /// <summary>
        /// Generates a serialized representation of this instance.
        /// </summary>
        /// <returns>The serialized object.</returns>
        public JObject toJSON()
        {
            JObject retVal = JSONUtilities.createJSON();
            foreach (string name in this.Keys)
            {
                // Keys are written as stored, so a round trip through fromJSON keeps the same
                // keys.
                retVal.Add(name, this[name].toJSON());
            }
            return retVal;
        }
    }
}
