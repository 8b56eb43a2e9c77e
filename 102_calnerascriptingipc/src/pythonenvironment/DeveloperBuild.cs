/*
 * Decides once, on first read of IsDeveloperBuild, whether this installation is a developer build,
 * and reuses that answer for the rest of the process. The state is built by a Lazy, so the file
 * check runs at most once, and the build counts as a developer build when a marker file under the
 * built-in Python's site-packages folder is absent.
 */
using System;
using calnera.scripting.ipc;
using Microsoft.Extensions.Logging;
using System.IO;

namespace calnera.scripting.ipc.pythonenvironment
{
    static class DeveloperBuild
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(DeveloperBuild));

        public static bool IsDeveloperBuild => state.Value.IsDevBuild;

        // thread safe lazy init
        // see https://codereview.stackexchange.com/questions/123012/thread-safe-lazy-initialization-of-an-object-with-no-default-constructor
        static Lazy<InternalState> state = new Lazy<InternalState>(() => new InternalState());

        class InternalState
        {
            public bool IsDevBuild { get; }

            public InternalState()
            {
                try
                {
                    // check for file embedded by build (deployment)
                    string pathOfFileWhichEmbeddedOnlyInOfficalBuild = Path.Combine(BuiltInPythonLocations.PathToSitePackages, @"calnera\private\info.txt");
                    IsDevBuild = !File.Exists(pathOfFileWhichEmbeddedOnlyInOfficalBuild);
                }
                catch (Exception ex)
                {
                    // If resolving the path or checking the file throws, only a warning is logged
                    // and IsDevBuild keeps its default false, so the build is then treated as
                    // official.
                    Log.Warn("Internal problem during startup", ex);
                }
            }
        }
    }
}
