using System;
using System.Diagnostics;

using calnera.ImageAbstraction;
using calnera.browser.jobs;
using TeltaTec.Scripting.PythonEnvironment;

namespace DeepLearningTrainer.preferences
{
    /// <summary>
    /// Checks a Python environment for the trainer: runs its Python and reports its version, or why
    /// it did not run, in <see cref="Details"/>; an environment that does not run ends with a warning
    /// (the test ran; the page shows its details).
    /// </summary>
    internal class TestPythonEnvJob : Job
    {
        private readonly IPythonEnvironment m_environment;
        private readonly string m_pythonPath;
        private readonly bool m_isCustom;

        public TestPythonEnvJob(IPythonEnvironment environment, string pythonPath, bool isCustom)
        {
            m_environment = environment;
            m_pythonPath = pythonPath;
            m_isCustom = isCustom;
            Name = "Test Python environment";
        }

        /// <summary>What the test found.</summary>
        public string Details { get; private set; }

        public override JobResult run(IProgressMonitor monitor)
        {
            monitor.BeginTask(Name, 1);
            string kind = m_isCustom ? "Custom" : "Default";
            try
            {
                if (string.IsNullOrEmpty(m_pythonPath))
                {
                    Details = $"{kind} Python environment: no Python is set.";
                    return JobResult.Warning;
                }
                var startInfo = new ProcessStartInfo
                {
                    FileName = m_pythonPath,
                    // -I keeps the user's site-packages out when the environment is isolated.
                    Arguments = (m_environment?.Isolated == true ? "-I " : string.Empty) + "-c \"import sys; print(sys.version)\"",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                };
                using (var process = Process.Start(startInfo))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    Details = $"{kind} Python environment: {m_pythonPath}{Environment.NewLine}{output}{error}";
                    return process.ExitCode == 0 ? JobResult.Successful : JobResult.Warning;
                }
            }
            catch (Exception e)
            {
                Details = $"{kind} Python environment: {m_pythonPath}{Environment.NewLine}{e.Message}";
                return JobResult.Warning;
            }
            finally
            {
                monitor.Done();
            }
        }
    }
}
