/*
 * Maps stored preferences, or a direct request, to one of three Python launch environments: the
 * built-in interpreter, an external interpreter or a conda environment. LoadFromPreferences reads
 * the stored type id and path and returns the matching environment, falling back to the built-in
 * one for an unknown id. The public factory methods create environments directly and expose
 * discovery of conda environments and installed interpreters.
 */
using System;
using System.Linq;
using calnera.scripting.ipc.preferences;
using Microsoft.Extensions.Logging;
using TeltaTec.Scripting.PythonEnvironment;

namespace calnera.scripting.ipc.pythonenvironment
{
    internal class PythonEnvironmentFactoryImpl : IPythonEnvironmentFactory
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(PythonEnvironmentFactoryImpl));

        internal static IIPCEnvironment LoadFromPreferences()
        {
            var type = IPCPreferences.PythonEnvironmentType;
            if (type == StartBuiltInPython.PreferenceId) // "builtin"
            {
                return StartBuiltInPython.Instance;
            }

            if (type == StartExternalPython.PreferenceId) // "external"
            {
                return new StartExternalPython(IPCPreferences.PythonExePath);
            }

            if (type == StartConda.PreferenceId) // "conda"
            {
                return new StartConda(IPCPreferences.PythonExePath);
            }

            // A blank type id means only a path may have been stored, so the path alone picks the
            // environment: the built-in path gives the shared built-in instance, any other
            // non-blank path an external interpreter.
            if (string.IsNullOrWhiteSpace(type))
            {
                // upgrade setting that did not existed before
                var pathOfExe = IPCPreferences.PythonExePath;
                if (string.IsNullOrWhiteSpace(pathOfExe))
                {
                    // Nothing chosen yet: the built-in Python where it is installed, else the
                    // first Python found on the machine.
                    if (!System.IO.File.Exists(StartBuiltInPython.Instance.Path) && new PythonEnvironmentFactoryImpl().FindPythonExePaths().FirstOrDefault() is string found)
                        return new StartExternalPython(found);
                    return StartBuiltInPython.Instance;
                }

                if (pathOfExe == StartBuiltInPython.Instance.Path)
                    return StartBuiltInPython.Instance;

                return new StartExternalPython(pathOfExe);
            }

            // Any other non-blank id is logged and falls back to the built-in environment instead
            // of failing.
            Log.WarnFormat("Unknown/unsupported value '{0}' for Python environment type, using internal", type);
            return StartBuiltInPython.Instance;
        }
        
        public IPythonEnvironment ForBuiltInPython()
        {
            return StartBuiltInPython.Instance;
        }

        public IPythonEnvironment ForExternalPython(string pathToExeOrCustomBatFile)
        {
            return new StartExternalPython(pathToExeOrCustomBatFile);
        }

        public IPythonEnvironment ForCondaEnvironment(string path)
        {
            return new StartConda(path);
        }

        public string[] FindCondaEnvironments()
        {
            return StartConda.FindCondaEnvironmentPaths();
        }

        /// <summary>
        /// Return all Python exe paths found on the machine, e.g. for offering these exe paths in an UI.
        /// </summary>
        public string[] FindPythonExePaths()
        {
            // The filter drops versions whose string starts with "2", so "3.11" is kept and "2.7"
            // is skipped.
            return FindPython.FindPathExePaths(version => !version.StartsWith("2")).ToArray();
        }
    }
}
