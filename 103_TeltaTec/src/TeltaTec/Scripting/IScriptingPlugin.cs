using System;

namespace TeltaTec.Scripting
{
    /// <summary>
    /// Implemented by plugins that add scripting types to the current module.
    /// </summary>
    public interface IScriptingPlugin
    {
        /// <summary>
        /// Gets all new types in this plugin that are supported by scripting. These types become members of the current module.
        /// </summary>
        /// <returns>New types supported by this plugin.</returns>
        System.Type[] GetScriptingTypes();

        /// <summary>
        /// Intended to be used as an escape hatch for irregularities. Do not use this unless you have to!
        /// </summary>
        /// <returns>Code that should be generate for the python page.</returns>
        System.Type[] GetScriptingExtensions();
    }
}
