using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore
{
    /// <summary>
    /// Supports to treat a JObject as a typed dictionary. Properties keep their current values
    /// even if the data object (JObject) itsself is being overwritten or discarded.
    /// </summary>
    public abstract class JObjectBasedData
    {
        /// <summary>
        /// Creates the object on the given data; an empty JObject is used when no data is given.
        /// </summary>
        protected JObjectBasedData(JObject data)
        {
            // A null argument yields an empty JObject, so Data is never null and the other members
            // need no null checks.
            Data = data ?? new JObject();
        }

        /// <summary>
        /// Dictionary of current data (property) values.
        /// </summary>
        protected JObject Data { get; }
		
        /// <summary>
        /// Determines whether there are no current properties (i.e. this dictionary is empty).
        /// </summary>
        public bool IsEmpty => !Data.Properties().Any();

        /// <summary>
        /// Returns the number of current properties (but this value might AND WILL in most of the
        /// cases differ from the number of properties defined by the derived class).
        /// </summary>
        public int PropertyCount => Data.Count;

        /// <summary>
        /// Gets the complete data of this object as JSON string.
        /// </summary>
        public string ToJson() =>
            Data.ToString(Formatting.None);

        /// <summary>
        /// Determines whether this dictionary contains the property. With help of this the existence
        /// of a properties value can be checked dependend on other properties.
        /// </summary>
        public bool HasProperty(string propertyName) =>
            Data.ContainsKey(propertyName);

        /// <summary>
        /// Removes the property and its value out of this dictionary and returns
        /// true if the property has been removed.
        /// </summary>
        public bool RemoveProperty(string propertyName) =>
            Data.Remove(propertyName);

        /// <summary>
        /// Returns the names of all properties.
        /// </summary>
        public IEnumerable<string> GetPropertyNames() =>
            Data.Properties().Select(x => x.Name);

        /// <summary>
        /// Reads the value of a specific property by its name and returns it typesafely. If the
        /// property is not found (or cannot be casted to the requested type) exception will be
        /// hidden and the requested default value will be returned.
        /// </summary>
        protected T GetValue<T>(string key, T defaultValue = default)
        {
            try
            {
                // ToObject may throw when the stored token cannot be converted to T; the catch
                // below turns that into the default value too.
                return Data.TryGetValue(key, out var value) ? value.ToObject<T>() : defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Sets the value of the property by its name.
        /// When the value is null the property will be removed.
        /// </summary>
        protected void SetJTokenValue(string propertyName, object value)
        {
            if (value == null)
            {
                RemoveProperty(propertyName);
                return;
            }

            try
            {
                // Assigning by key replaces an existing property of the same name, so a name never
                // appears twice.
                Data[propertyName] = JToken.FromObject(value);
            }
            catch
            {
                // A value that cannot be turned into a JToken drops the property instead of
                // leaving its previous value behind.
                RemoveProperty(propertyName);
            }
        }
    }
}
