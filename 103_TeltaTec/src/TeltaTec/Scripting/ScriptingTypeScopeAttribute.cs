using System;

namespace TeltaTec.Scripting
{
    /// <summary>
    /// Selects which scripting API surface a class belongs to.
    /// </summary>
    public enum ScriptingTypeScope
    {
        FullAPI,
        OperationAPI,
        // Scopes the object store, tracing and 4D viewer scripting types are tagged with; the
        // scripting host selects types by FullAPI and OperationAPI only.
        Framework,
        Extension,
        Touchlens,
        Global,
        Result,
        Scripting,
        NoData,
        UI,
        Rendering,
        TypeInfo,
        NormalScript,
        MainProcess,
        PluginProcess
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
            this.TypeScopes = new[] { typeScope };
        }

        /// <summary>
        /// Tags a class with several scopes at once; TypeScope is the first of them.
        /// </summary>
        public ScriptingTypeScopeAttribute(params ScriptingTypeScope[] typeScopes)
        {
            this.TypeScope = typeScopes[0];
            this.TypeScopes = typeScopes;
        }

        public ScriptingTypeScope[] TypeScopes { get; }
        public ScriptingTypeScope TypeScope { get; }
    }
}
