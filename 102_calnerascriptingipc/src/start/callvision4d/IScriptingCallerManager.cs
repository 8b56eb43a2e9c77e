#nullable enable
namespace calnera.scripting.ipc.start.callvision4d {
    /// <summary>
    /// Provides calling of callbacks that listen for static calls and instance member calls
    /// </summary>
    public interface IScriptingCallerManager : IWrapperTypeManager {

        /// <summary>
        /// Returns null when the type has no static caller registered.
        /// </summary>
        IStaticMemberCaller? ResolveStaticCaller(string type);

        /// <summary>
        /// Returns null when the type has no instance caller registered.
        /// </summary>
        IInstanceMemberCaller? ResolveInstanceCaller(string type);

    }

}
