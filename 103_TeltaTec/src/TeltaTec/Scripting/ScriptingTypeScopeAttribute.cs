using System;

namespace TeltaTec.Scripting
{
    /// <summary>
    /// Selects which scripting API surface a class belongs to.
    /// </summary>
    public enum ScriptingTypeScope
    {
        FullAPI,
        OperationAPI
    }

    /// <summary>
    /// AllowMultiple lets one class be tagged with both scopes, so readers must collect every
    /// instance rather than the first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ScriptingTypeScopeAttribute : Attribute
    {
        public ScriptingTypeScopeAttribute(ScriptingTypeScope typeScope)
        {
            this.TypeScope = typeScope;
        }
        public ScriptingTypeScope TypeScope { get; }
    }
}
