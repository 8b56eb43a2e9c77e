/*
 * Decides, for each scripting type, whether to include or exclude it, based on
 * ScriptingTypeScopeAttribute markers read by reflection. Callers pick one of these methods as a
 * FilterDelegate. AcceptAll includes everything. The two scope-based filters look only at
 * attributes declared directly on the type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeltaTec.Scripting;

namespace calnera.scripting.ipc.start.callvision4d.fromreflection
{
    public static class ScriptingTypeFilter
    {
        public delegate FilterResult FilterDelegate(Type scriptingType);

        public enum FilterResult
        {
            Include,
            Exclude
        }

        public static FilterResult AcceptAll(Type scriptingType) => FilterResult.Include;

        /// <summary>
        /// A type with no API scope (FullAPI or OperationAPI; other scopes don't select) counts as
        /// full API and is included; only types whose API scopes all differ from FullAPI are excluded.
        /// </summary>
        public static FilterResult AcceptOnlyFullAPI(Type scriptingType)
        {
            var scopeAttributes = GetScriptingTypeScopeAttributes(scriptingType);

            if (!scopeAttributes.Any(s => s.TypeScope == ScriptingTypeScope.FullAPI || s.TypeScope == ScriptingTypeScope.OperationAPI))
                return FilterResult.Include;

            return scopeAttributes.Any(s => s.TypeScope == ScriptingTypeScope.FullAPI)
                ? FilterResult.Include
                : FilterResult.Exclude;
        }

        /// <summary>
        /// Includes a type only when at least one of its scope attributes is OperationAPI. A type
        /// with no scope attributes is excluded here, whereas AcceptOnlyFullAPI includes it.
        /// </summary>
        public static FilterResult AcceptOnlyOperatorAPI(Type scriptingType)
        {
            var scopeAttributes = GetScriptingTypeScopeAttributes(scriptingType);

            return scopeAttributes.Any(s => s.TypeScope == ScriptingTypeScope.OperationAPI)
                ? FilterResult.Include
                : FilterResult.Exclude;
        }

        /// <summary>
        /// Passing false for inherit means scope attributes on base classes are ignored, so a
        /// derived type must carry its own.
        /// </summary>
        private static IEnumerable<ScriptingTypeScopeAttribute> GetScriptingTypeScopeAttributes(Type scriptingType) =>
            scriptingType.GetCustomAttributes(typeof(ScriptingTypeScopeAttribute), false).Cast<ScriptingTypeScopeAttribute>();
    }
}
