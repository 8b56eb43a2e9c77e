using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using calnera.ImageAbstraction;
using calnera.browser.jobs;
using Microsoft.Extensions.Logging;

namespace DeepLearningTrainer.data
{
    /// <summary>
    /// Runs one operation of the deep-learning Python scripts in a separate Python process. The
    /// operation's arguments travel in a JSON file; the script reports on stdout with lines
    /// "calnera:key=value": "progress" (0..100), "error", "success" and any other key, which is
    /// kept in <see cref="Variables"/> (e.g. "onnx_path").
    /// </summary>
    internal class PythonJob : Job
    {
        private const string KEY_ERROR = "error";
        private const string KEY_PROGRESS = "progress";
        private const string KEY_SUCCESS = "success";
        private const string SCRIPT_LOCATION = "samples/dlScripts/start_dl_training.py";

        private static readonly Regex s_loggingRegex = new Regex("^calnera:(?'key'.+?)=(?'value'.*)$", RegexOptions.Singleline | RegexOptions.Compiled);

        private readonly PythonStartInfo m_startInfo;
        private readonly List<string> m_errors = new List<string>();
        private readonly Dictionary<string, string> m_variables = new Dictionary<string, string>();
        private IProgressMonitor m_monitor;
        private bool m_successReceived;

        public PythonJob(PythonStartInfo startInfo)
        {
            m_startInfo = startInfo ?? throw new ArgumentNullException(nameof(startInfo));
            Name = startInfo.Operation;
            Task = startInfo.Operation;
            string startupPath = calnera.Browser.LocationService?.StartupPath ?? AppDomain.CurrentDomain.BaseDirectory;
            ScriptPath = Path.Combine(startupPath, SCRIPT_LOCATION);
        }

        /// <summary>The task label shown by the progress monitor.</summary>
        public string Task { get; set; }

        /// <summary>
        /// The Python interpreter that runs the script: the one the trainer's preferences name,
        /// else python3 from the path.
        /// </summary>
        public string PythonPath { get; set; } = (calnera.Browser.PreferencesService != null ? preferences.DLTrainerPreferences.GetEffectivePythonPath() : null) ?? "python3";

        /// <summary>The script that runs the operation.</summary>
        public string ScriptPath { get; set; }

        /// <summary>Errors the script reported (or that starting it raised).</summary>
        public IList<string> Errors => m_errors;

        /// <summary>Values the script reported under keys this job does not handle itself.</summary>
        public IDictionary<string, string> Variables => m_variables;

        public override JobResult run(IProgressMonitor monitor)
        {
            m_monitor = monitor;
            m_monitor.BeginTask(Task ?? string.Empty, 100);
            string argsFile = null;
            try
            {
                if (m_startInfo.Args != null)
                {
                    argsFile = Path.GetTempFileName();
                    File.WriteAllText(argsFile, m_startInfo.Args.ToString());
                }

                var startInfo = new ProcessStartInfo
                {
                    FileName = PythonPath,
                    Arguments = $"\"{ScriptPath}\" -o {m_startInfo.Operation}" + (argsFile != null ? $" -s \"{argsFile}\"" : string.Empty),
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8,
                };
                startInfo.EnvironmentVariables["PYTHONUNBUFFERED"] = "TRUE";
                startInfo.EnvironmentVariables["PYTHONIOENCODING"] = "utf-8";

                m_successReceived = false;
                using (var process = new Process { StartInfo = startInfo })
                {
                    process.OutputDataReceived += (sender, e) => HandleStdOut(e?.Data);
                    process.Start();
                    using (m_monitor.Token.Register(() => { try { process.Kill(); } catch { } }))
                    {
                        process.BeginOutputReadLine();
                        // stderr is read here while stdout comes by events, so neither pipe fills up.
                        string error = process.StandardError.ReadToEnd();
                        process.WaitForExit();
                        if (!string.IsNullOrEmpty(error))
                            Logger.LogInformation("Python job output:\r\n" + error);
                    }

                    m_monitor.Done();
                    if (m_monitor.IsCanceled)
                        return JobResult.Canceled;

                    Logger.LogInformation($"Python exit code: {process.ExitCode}");
                    // Success needs a clean exit, no error line and the explicit success line.
                    if (process.ExitCode != 0 || m_errors.Any() || !m_successReceived)
                        return JobResult.Failed;
                    return JobResult.Successful;
                }
            }
            catch (Exception e)
            {
                m_errors.Add(e.Message);
                Logger.LogError(e, "Python job failed.");
                return JobResult.Failed;
            }
            finally
            {
                if (argsFile != null)
                    File.Delete(argsFile);
            }
        }

        /// <summary>
        /// Handles one reported key/value pair; keys other than error, progress and success are kept
        /// in <see cref="Variables"/>.
        /// </summary>
        protected virtual void SetKeyValue(string key, string value)
        {
            switch (key)
            {
                case KEY_ERROR:
                    if (!string.IsNullOrEmpty(value))
                        m_errors.Add(value.Replace("\\n", Environment.NewLine));
                    break;
                case KEY_PROGRESS:
                    if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double progress))
                        m_monitor?.SetWorkDone(Math.Max(0, Math.Min(100, progress)));
                    break;
                case KEY_SUCCESS:
                    m_successReceived = true;
                    break;
                default:
                    m_variables[key] = value;
                    break;
            }
        }

        /// <summary>
        /// Reads "current/total", e.g. "3/20" gives 3 and 20.
        /// </summary>
        protected static bool TryParseCurrentTotal(string value, out int current, out int total)
        {
            current = 0;
            total = 0;
            string[] parts = value?.Split('/');
            return parts != null && parts.Length == 2
                && int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out current)
                && int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out total);
        }

        private void HandleStdOut(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            Match match = s_loggingRegex.Match(text);
            if (match.Success)
                SetKeyValue(match.Groups["key"].Value, match.Groups["value"].Value.TrimEnd('\r'));
        }

        private static ILogger Logger => LogManager.GetLogger(typeof(PythonJob));
    }
}
