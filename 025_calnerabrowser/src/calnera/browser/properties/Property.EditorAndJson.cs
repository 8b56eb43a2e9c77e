using System;

namespace calnera.browser
{
    public abstract partial class Property
    {
        /// <summary>The UITypeEditor type a property grid edits the value with (null: the value type's own).</summary>
        public Type EditorType { get; set; }

        /// <summary>A value written as its invariant string in JSON (null for an empty string).</summary>
        protected T FromJsonConvert<T>(string invariantString)
        {
            return string.IsNullOrEmpty(invariantString) ? default : Newtonsoft.Json.JsonConvert.DeserializeObject<T>(invariantString);
        }

        /// <summary>The invariant string of a value: its JSON.</summary>
        protected string JsonConvert(object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }
    }
}
