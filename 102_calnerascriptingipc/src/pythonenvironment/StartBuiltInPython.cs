/*
 * Launch environment for the Python interpreter shipped with the installation. It is a single
 * shared instance whose path comes from BuiltInPythonLocations; it starts that executable directly
 * with the given arguments and saves its id and path as the active preference.
 */
using System;
using calnera.scripting.ipc.preferences;
using Microsoft.Extensions.Logging;
using TeltaTec.Scripting.PythonEnvironment;

namespace calnera.scripting.ipc.pythonenvironment
{
    /// <summary>
    /// Start python.exe from internal directory (build by research workstation build, packaged in installer)
    /// </summary>
    internal class StartBuiltInPython : IIPCEnvironment
    {
        public static readonly IIPCEnvironment Instance = new StartBuiltInPython();

        public const string PreferenceId = "builtin";

        /// <summary>
        /// Private so that Instance, which the factory returns and compares paths against, is the
        /// only object of this class.
        /// </summary>
        private StartBuiltInPython()
        {
        }

        public PythonEnvironmentType Type => PythonEnvironmentType.BuiltIn;

        public string PathLabel => "Built-in";

        public string Path => BuiltInPythonLocations.PathToPythonexe;

        public bool Isolated { get; set; }

        /// <summary>
        /// The executable is started directly with the arguments unchanged; unlike the external
        /// environment, no "-I" flag is added here even when Isolated is set.
        /// </summary>
        public void ApplyForRun(string workingDirectory, PythonStartCommand pythonStartCommand, out string startInfoFileName, out string startInfoWorkingDirectory, out string startInfoArguments)
        {
            startInfoFileName = Path;
            startInfoWorkingDirectory = workingDirectory;
            startInfoArguments = pythonStartCommand.ArgumentStringForPython;
         }

        /// <summary>
        /// Saves setting for built in python
        /// </summary>
        public void SaveAsActiveToPreferences()
        {
            IPCPreferences.PythonEnvironmentType = PreferenceId;
            IPCPreferences.PythonExePath = Path;
        }

        public string ShortInfo => "built-in@'" + Path + "'";
    }
}
