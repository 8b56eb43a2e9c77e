using Microsoft.Extensions.Logging;
using TeltaTec.Scripting;
using calnera.browser.runtime;
using calnera.scripting.ipc.start.callvision4d.fromreflection;

/// Depending on the app scenario it may time to discover the types that are present in the running app which can be used for Scripting. Using an object of type ScriptingTypeCallResolver you can convert native CLR object to python objects and back.
namespace calnera.scripting.ipc.start
{
    public class DiscoverTypesToRun
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(DiscoverTypesToRun));

        /// Try to discover types necessary for scripting to run at this point for full API. May return null if for any reason there's a problem with the assembly scanning.
        public static ScriptingTypeCallResolver? ResolverOrNull(ScriptingTypeScope? apiScope = null)
        {
            return GetLazyInstance(apiScope).Value;
        }

        /// Try to discover types necessary for scripting to run at this point for full API. If method returns there's for sure a value. However the calling side must catch any exception that may be send back from script side that derived from the called methods. 
        public static ScriptingTypeCallResolver ResolverOrThrowWhenMissing(ScriptingTypeScope? apiScope = null)
        {
#pragma warning disable CS8603 // Possible null reference return.
            // Throws only when discovery failed and the cached Lazy value is null.
            return GetLazyInstance(apiScope).Value ?? throw new InvalidOperationException("Couldn't resolve types for scope " + apiScope);
#pragma warning restore CS8603 // Possible null reference return.
        }

        /// <summary>
        /// Each filter gets its own Lazy, so discovery runs at most once per scope; a failed
        /// discovery is cached as null and is never retried.
        /// </summary>
        private static System.Lazy<ScriptingTypeCallResolver?> ScriptingTypeCallResolverAcceptAll =
            new System.Lazy<ScriptingTypeCallResolver?>(() => { return CreateCallResolverInstance(ScriptingTypeFilter.AcceptAll); });

        private static System.Lazy<ScriptingTypeCallResolver?> ScriptingTypeCallResolverAcceptFullAPI =
            new System.Lazy<ScriptingTypeCallResolver?>(() => { return CreateCallResolverInstance(ScriptingTypeFilter.AcceptOnlyFullAPI); });

        private static System.Lazy<ScriptingTypeCallResolver?> ScriptingTypeCallResolverAcceptOperatorAPI =
            new System.Lazy<ScriptingTypeCallResolver?>(() => { return CreateCallResolverInstance(ScriptingTypeFilter.AcceptOnlyOperatorAPI); });

        /// <summary>
        /// A null scope selects the accept-all resolver; any scope other than FullAPI or
        /// OperatorAPI throws ArgumentException instead of falling back to a default.
        /// </summary>
        private static System.Lazy<ScriptingTypeCallResolver?> GetLazyInstance(ScriptingTypeScope? scope)
        {
            if (!scope.HasValue)
            {
                return ScriptingTypeCallResolverAcceptAll;
            }
            switch (scope.Value)
            {
                case ScriptingTypeScope.FullAPI:
                    return ScriptingTypeCallResolverAcceptFullAPI;
                case ScriptingTypeScope.OperationAPI:
                    return ScriptingTypeCallResolverAcceptOperatorAPI;
                default:
                    throw new ArgumentException("unsupported scope");
            }
        }



        /// <summary>
        /// Any exception from discovery is logged as a warning and turned into null, so callers see
        /// a missing resolver rather than the exception.
        /// </summary>
        private static ScriptingTypeCallResolver? CreateCallResolverInstance(ScriptingTypeFilter.FilterDelegate filter)
        {
            try
            {
                return Discover(filter);
            }
            catch (System.Exception e)
            {
                Log.Warn("Detected problems in scripting IPC infrastructure", e);
                return null;
            }
        }

        private static ScriptingTypeCallResolver Discover(ScriptingTypeFilter.FilterDelegate filter)
        {
            ScriptingTypes types = new ScriptingTypes(filter);
            // Types from scripting plugins are added first, then the standard non-scripting types
            // and the dictionary mapping.
            ExtensionHelper.InitExtensions<TeltaTec.Scripting.IScriptingPlugin>("scripting.net", types.AddFromScriptingPlugin);

            types.AddStandardNonScriptingTypes();
            // Dictionary<string, string> maps to the built-in Python dict.
            types.AddNonScriptingType(typeof(System.Collections.Generic.Dictionary<string, string>), new PythonNonScriptingTypeMapping("dict", PythonNonScriptingTypeMapping.Map.BuiltIn), false);

            // Duplicates are removed before Freeze, because Freeze ends the phase in which the
            // collected types can still change.
            types.RemoveDoublettes();
            types.Freeze();
            return new ScriptingTypeCallResolver(types);
        }
    }
}
