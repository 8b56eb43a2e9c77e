using calnera.browser;
using System;

namespace calnera
{
    /// <summary>
    /// Process-wide holder of one IScriptingSupport. It is not thread synchronized, so Init and
    /// Stop are expected on the UI thread.
    /// </summary>
    public static class ScriptingSupport
    {
        private static IScriptingSupport s_instance;

        public static ScriptRunner ScriptRunner
        {
            get
            {
                // Returns null both before Init and after StopInstance.
                return s_instance?.ScriptRunner;
            }
        }

        /// <summary>
        /// The single instance of the scripting support. Must have been initialized using Init.
        /// </summary>
        /// <value>
        /// The singleton instance.
        /// </value>
        public static IScriptingSupport Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Initializes the singleton of the scripting support when the applictions main window becomes available.
        /// This method can only be used to init the singleton once. Passing null installs a scripting support that does nothing.
        /// Scripting support is specific for each application instance else there is a race condition when
        /// multiple applications are active.
        /// </summary>
        /// <param name="scriptingSupport">The scripting support.</param>
        /// <exception cref="System.InvalidOperationException">When singleton has already been initialized.</exception>
        public static void Init(IScriptingSupport scriptingSupport)
        {
            // A second Init throws, even when the first call passed null, because null is replaced
            // by the fallback.
            if (s_instance != null)
            {
                throw new InvalidOperationException();
            }

            // Null installs the no-op fallback, so after Init the instance is never null until
            // StopInstance.
            s_instance = scriptingSupport ?? new NullScriptingSupport();
        }

        /// <summary>
        /// Call this in App/MainWindow.Initialized
        /// </summary>
        public static void StartInstance()
        {
            // Before Init this does nothing silently, without throwing.
            if (s_instance != null)
            {
                s_instance.startService();
            }
        }

        /// <summary>
        /// Call this in App/MainWindow.Closing
        /// </summary>
        public static void StopInstance()
        {
            if (s_instance != null)
            {
                s_instance.stopService();
                // Clearing the field lets Init be called again after a stop. Without it, a later
                // Init would throw.
                s_instance = null;
            }
        }
    }
}
