/*
 * Data-free marker attribute, allowed only on constructors, methods and properties, so only its
 * presence carries meaning.
 */
using System;

namespace TeltaTec.Scripting
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property)]
    public class ScriptingIgnoreAttribute : Attribute
    {
        public ScriptingIgnoreAttribute() { }
    }
}
