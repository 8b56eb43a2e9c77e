/*
 * Extends a Python environment for IPC use: describing itself, saving itself as the active choice,
 * and preparing a run.
 */
using TeltaTec.Scripting.PythonEnvironment;

#nullable enable
namespace calnera.scripting.ipc.pythonenvironment
{
    public interface IIPCEnvironment : IPythonEnvironment
    {
        string ShortInfo { get; }
        void SaveAsActiveToPreferences();
        /// <summary>
        /// Each of the three out start values may come back null.
        /// </summary>
        void ApplyForRun(string workingDirectory, PythonStartCommand pythonStartCommand,
            out string? startInfoFileName, out string? startInfoWorkingDirectory, out string? startInfoArguments);
    }
}
