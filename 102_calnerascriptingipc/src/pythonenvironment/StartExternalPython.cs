/*
 * Launch environment for a Python executable or wrapper script at a path the user gives, saved
 * under the "external" id. ApplyForRun starts the path directly, optionally in isolated mode, or
 * runs .bat and .cmd files through cmd.exe.
 */
using System.IO;
using calnera.scripting.ipc.preferences;
using TeltaTec.Scripting.PythonEnvironment;

namespace calnera.scripting.ipc.pythonenvironment
{
    /// <summary>
    /// Start external python (installed another time, or conda) given its path
    /// </summary>
    internal class StartExternalPython : IIPCEnvironment
    {
        public const string PreferenceId = "external";

        public StartExternalPython(string path)
        {
            Path = path ?? string.Empty;
        }

        public PythonEnvironmentType Type => PythonEnvironmentType.ExternalPython;

        public string PathLabel => "External Python";

        public string Path { get; }

        public bool Isolated { get; set; }

        public void ApplyForRun(string workingDirectory, PythonStartCommand pythonStartCommand, out string startInfoFileName, out string startInfoWorkingDirectory, out string startInfoArguments)
        {
            // Lowering first makes the extension check case-insensitive, so "RUN.BAT" also counts
            // as a batch file.
            var pathToPyExeLower = Path.ToLowerInvariant();

            if (pathToPyExeLower.EndsWith(".bat") || pathToPyExeLower.EndsWith(".cmd"))
            {
                // Special case: We want to start a bat file
                //  Example: C:\Users\<User>\anaconda3\envs\python311\Scripts\activate.bat C:\Users\<User>\anaconda3\envs\python311 && python --version
                //
                startInfoFileName = FindCmdExe.GetPathOfCmdExe();
                startInfoWorkingDirectory = workingDirectory;
                // Produces cmd /c ""C:\x\run.bat" ARGS": the script receives the Python arguments
                // as its own, and Isolated is not applied on this branch.
                startInfoArguments = $"/c \"\"{Path}\" {pythonStartCommand.ArgumentStringForPython}\"";

                return;
            }

            startInfoFileName = Path;
            startInfoWorkingDirectory = workingDirectory;
            startInfoArguments = pythonStartCommand.ArgumentStringForPython;

            if (Isolated)
            {
                // The flag goes in front of the script argument, e.g. "a.py" in quotes becomes -I
                // followed by it, since Python reads its options before the script path.
                startInfoArguments = "-I " + startInfoArguments;
            }
        }

        /// <summary>
        /// Saves setting for exe path
        /// </summary>
        public void SaveAsActiveToPreferences()
        {
            IPCPreferences.PythonEnvironmentType = PreferenceId;
            IPCPreferences.PythonExePath = Path;
        }

        public string ShortInfo => "external@'" + Path + "'";
    }
}
