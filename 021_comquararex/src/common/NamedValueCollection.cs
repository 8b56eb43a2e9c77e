using System.Collections.Generic;

namespace com.quararex.common
{
    /// <summary>
    /// A class for a collection of objects with a string label (i.e. a dictionary)
    /// </summary>
    public class NamedValueCollection : Dictionary<string, object>
    {
        /// <summary>
        /// Gets the value associated with the passed name
        /// </summary>
        /// <param name="name">The name associated with the value</param>
        /// <returns></returns>
        public object getValue(string name)
        {
            // Throws KeyNotFoundException when the name is absent.
            return this[name];
        }


        /// <summary>
        /// Gets the value associated with the passed name
        /// </summary>
        /// <param name="name">The name associated with the value</param>
        /// <returns></returns>
        public object getValueWithDefault(string name, object defaultValue)
        {
            object value;
            // A missing name and a name mapped to null both give the default.
            TryGetValue(name, out value);
            if (value == null)
            {
                return defaultValue;
            }
            return value;
        }
    }
}
