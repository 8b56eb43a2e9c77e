using System;

namespace TeltaTec.Scripting
{
    /// <summary>
    /// With this attribute custom import statements can be added to an imported module.
    /// A typical usage is to add the include statements of embedded python files.
    /// <para>
    /// Multiple instances of this attribute can be used to add multiple import statements.
    /// </para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ScriptingImportAttribute : Attribute
    {
        /// <summary>
        /// The string is written into the generated module as is, so it must be a complete, valid
        /// Python import line.
        /// </summary>
        public ScriptingImportAttribute(string customImport)
        {
            this.CustomImport = customImport;
        }

        /// <summary>
        /// A custom import string that will be added to the generated python module as is.
        /// </summary>
        public string CustomImport { get; }
    }
}
