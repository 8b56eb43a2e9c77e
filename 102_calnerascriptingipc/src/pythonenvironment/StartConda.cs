/*
 * Runs Python inside a conda environment: cmd.exe calls the environment's activate.bat and then
 * runs python with the requested arguments in the same shell. The stored path may name an activate
 * .bat file or an environment folder. TryGetEnv works out which activate.bat and environment
 * folder to use, and starts the path directly when none is found. FindCondaEnvironmentPaths reuses
 * the same check to filter the user's list of conda environments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using calnera.scripting.ipc.preferences;
using Microsoft.Extensions.Logging;
using TeltaTec.Scripting.PythonEnvironment;

namespace calnera.scripting.ipc.pythonenvironment
{
    /// <summary>
    /// Start conda environment given path
    /// </summary>
    class StartConda : IIPCEnvironment
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(StartConda));

        public const string PreferenceId = "conda";

        private readonly string PathToConda;

        public StartConda(string path)
        {
            // Null becomes empty so the file checks and stored preference always see a string; an
            // empty path matches no file or folder and ends in the direct-start fallback.
            PathToConda = path ?? string.Empty;
        }

        public bool Isolated { get; set; }

        PythonEnvironmentType IPythonEnvironment.Type => PythonEnvironmentType.CondaEnvironment;

        string IPythonEnvironment.PathLabel => "Conda";

        string IPythonEnvironment.Path => PathToConda;

        void IIPCEnvironment.ApplyForRun(string workingDirectory, PythonStartCommand pythonStartCommand, out string startInfoFileName, out string startInfoWorkingDirectory, out string startInfoArguments)
        {
            TryGetEnv(PathToConda, workingDirectory, pythonStartCommand, out startInfoFileName, out startInfoWorkingDirectory, out startInfoArguments);
        }

        /// <summary>
        /// logic is from 3.x IronPython file GetPathToIpyAndArgsForConda
        /// </summary>
        private static bool TryGetEnv(string pathToConda, string workingDirectory, PythonStartCommand pythonStartCommand, out string startInfoFileName, out string startInfoWorkingDirectory, out string startInfoArguments)
        {
            //
            // conda environments
            //   UI - python\anaAlyse - Conda  - C:\Users\-USER-\Anaconda3\envs\python35
            //   Anaconda3/envs/python35/PythonEnvAPI.bat
            //   Anaconda3/envs/python35/Scripts/activate.bat
            //

            if (File.Exists(pathToConda) &&
                String.Equals(System.IO.Path.GetExtension(pathToConda), ".bat", StringComparison.InvariantCultureIgnoreCase))
            {
                var pathOfActivateBat = pathToConda;

                // For a .bat path the environment folder is the parent of the bat's folder, e.g.
                // C:\env\Scripts\activate.bat gives C:\env.
                var pathOfEnvironment = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(pathOfActivateBat),
                    "..")); // get parent of Scripts folder

                ForActivateBat(workingDirectory, pythonStartCommand, pathOfActivateBat, pathOfEnvironment, out startInfoFileName, out startInfoWorkingDirectory, out startInfoArguments);
                return true;
            }

            // A folder path is taken as the environment itself; activate.bat is looked for first
            // in that folder's own Scripts subfolder.
            if (Directory.Exists(pathToConda))
            {
                // user enters path of conda installation, e.g. C:\Users\-USER-\Anaconda3\envs\python35
                var pathToPythonEnvAPIBat = System.IO.Path.Combine(pathToConda, "Scripts", "activate.bat");

                if (File.Exists(pathToPythonEnvAPIBat))
                {
                    var pathOfActivateBat = pathToPythonEnvAPIBat;
                    // GetFullPath normalises the folder and trailing backslashes are removed, e.g.
                    // C:\env\ becomes C:\env.
                    var pathOfEnvironment = System.IO.Path.GetFullPath(pathToConda).TrimEnd('\\');
                    ForActivateBat(workingDirectory, pythonStartCommand, pathOfActivateBat, pathOfEnvironment, out startInfoFileName, out startInfoWorkingDirectory, out startInfoArguments);
                    return true;
                }
                else
                {
                    // try to find it 2 levels higher
                    var pathToActivateBatInAnaConda = System.IO.Path.GetFullPath(System.IO.Path.Combine(pathToConda, "..", "..", "Scripts", "activate.bat"));

                    // Second try for a folder such as C:\Anaconda3\envs\py35: two levels up gives
                    // C:\Anaconda3\Scripts\activate.bat, which is then called with the environment
                    // folder as its argument.
                    if (File.Exists(pathToActivateBatInAnaConda))
                    {
                        var pathOfActivateBat = pathToActivateBatInAnaConda;
                        var pathOfEnvironment = System.IO.Path.GetFullPath(pathToConda).TrimEnd('\\');
                        ForActivateBat(workingDirectory, pythonStartCommand, pathOfActivateBat, pathOfEnvironment, out startInfoFileName, out startInfoWorkingDirectory, out startInfoArguments);
                        return true;
                    }
                }
            }

            // Neither a .bat file nor a folder with a usable activate.bat: the path is started
            // directly like an interpreter, with no activation, and false tells callers no conda
            // setup was found.
            startInfoFileName = pathToConda;
            startInfoWorkingDirectory = workingDirectory;
            startInfoArguments = pythonStartCommand.ArgumentStringForPython;
            return false; // just start as before
        }

        private static void ForActivateBat(string workingDirectory, PythonStartCommand pythonStartCommand, string pathOfActivateBat, string pathOfEnvironment, out string startInfoFileName, out string startInfoWorkingDirectory, out string startInfoArguments)
        {
            // via cmd.exe!
            // 
            // cmd /c PROGRAM ARG1 ARG2 .. and then check ERRORLEVEL
            //


            startInfoFileName = FindCmdExe.GetPathOfCmdExe();
            startInfoWorkingDirectory = workingDirectory;
            // Produces cmd /c ""activate.bat" "env" && python ARGS": the outer quote pair encloses
            // the whole command line, and && runs python only if activation succeeded, in the same
            // cmd process so the activated environment applies.
            startInfoArguments = $"/c \"\"{pathOfActivateBat}\" \"{pathOfEnvironment}\" && python {pythonStartCommand.ArgumentStringForPython}\"";
        }

        /// <summary>
        /// Saves setting for conda path
        /// </summary>
        public void SaveAsActiveToPreferences()
        {
            // The path is stored exactly as given, so the next LoadFromPreferences builds the same
            // conda environment again.
            IPCPreferences.PythonEnvironmentType = PreferenceId;
            IPCPreferences.PythonExePath = PathToConda;
        }

        public string ShortInfo => "conda@'" + PathToConda + "'";

        /// <summary>
        /// Reads .conda\environments.txt in the user profile, one path per line, and keeps the
        /// lines TryGetEnv accepts; the working directory and command passed are empty because only
        /// the true/false result is used. A line that throws is logged and skipped, while a missing
        /// file or any other failure returns null rather than an empty array.
        /// </summary>
        internal static string[] FindCondaEnvironmentPaths()
        {
            try
            {
                var environmentsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".conda", "environments.txt");
                if (!File.Exists(environmentsFile))
                {
                    return null;
                }

                var paths = new List<string>();
                foreach (var line in File.ReadAllLines(environmentsFile))
                {
                    try
                    {
                        if (TryGetEnv(line, "", PythonStartCommand.GeneralCommand(""),
                            out var startInfoFileName,
                            out var startInfoWorkingDirectory,
                            out var startInfoArguments))
                        {
                            paths.Add(line);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.InfoFormat("Skipped line '{0}' because of {1}", line, ex.Message);
                    }
                }

                return paths.ToArray();
            }
            catch (Exception ex)
            {
                Log.Info("Conda discovery failed", ex);
                return null;
            }
        }
    }
}
