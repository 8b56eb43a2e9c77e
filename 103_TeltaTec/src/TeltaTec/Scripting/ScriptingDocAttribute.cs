using System;

namespace TeltaTec.Scripting
{
    /// <summary>
    /// Provides a custom documentation that is annotated with a class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Field)]
    public class ScriptingDocAttribute : Attribute
    {
        /// <summary>
        /// The text is stored unchanged. It can be placed on classes, constructors, methods and
        /// fields, but not on properties.
        /// </summary>
        public ScriptingDocAttribute(string documentation)
        {
            this.Documentation = documentation;
        }

        /// <summary>
        /// The custom documentation
        /// </summary>
        public string Documentation { get; }
    }
}
