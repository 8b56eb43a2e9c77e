/*
 * Class-only attribute carrying one module name string, stored unchanged and exposed read-only.
 */
using System;

namespace TeltaTec.Scripting
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ScriptingModuleAttribute : Attribute
    {
        public ScriptingModuleAttribute(string moduleName)
        {
            this.ModuleName = moduleName;
        }
        public string ModuleName { get; }
    }
}
