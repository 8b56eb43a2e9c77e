using System;

namespace TeltaTec.Scripting
{
    /// <summary>
    /// Python uses small caps underscore style.
    /// For some APIs this is not convenient.
    /// When an element is marked with this attribute then the given name is used instead.
    /// A method name can contain module and type information as separated parts with point. Then these parts
    /// are not removed from the generated name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method|AttributeTargets.Field)]
    public class ScriptingNameAttribute : Attribute
    {
        /// <summary>
        /// Because the given name is used verbatim, it must already be a valid Python identifier,
        /// or a dotted path as described above.
        /// </summary>
        public ScriptingNameAttribute(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// The name to use.
        /// </summary>
        public string Name { get;  }
    }
}
