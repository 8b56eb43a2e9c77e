using System;

namespace TeltaTec.Scripting
{
    /// <summary>
    /// Marks a type or member as deprecated.
    /// The API checker tool will warn if the type or member is used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method |AttributeTargets.Property| AttributeTargets.Field)]
    public class ScriptingDeprecatedAttribute : Attribute
    {
        /// <summary>
        /// The message is kept as given. Unlike ScriptingDocAttribute, this one can also be placed
        /// on properties.
        /// </summary>
        public ScriptingDeprecatedAttribute(string deprecatedMessage)
        {
            this.DeprecatedMessage = deprecatedMessage;
        }
        public string DeprecatedMessage { get; }
    }
}
