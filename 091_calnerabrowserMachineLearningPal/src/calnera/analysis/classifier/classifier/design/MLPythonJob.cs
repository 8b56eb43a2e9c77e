/*
 * Runs the scikit training script in a separate Python process and turns its output into a job
 * result. CreateTrainingJob builds a JSON argument object from the training job's model type and
 * temp file paths. run writes that object to a temp file, starts Python with the script path, the
 * operation and the file, and follows the process until it exits. Standard output lines of the
 * form calnera:key=value update progress, collect error text or mark success; standard error is
 * only logged. The job succeeds only when the process exits with code zero, reports no error and
 * sends a success line, and cancelling the monitor kills the process.
 */
using calnera.browser.jobs;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Logging;
using System;
using calnera.browser.MachineLearningPalette.Resources;
using System.Collections.Generic;
using calnera.ImageAbstraction;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;
using System.Text;
using System.Globalization;

namespace calnera.analysis.classifier.classifier.design
{
	class MLPythonJob : Job
	{
		private const string KEY_ERROR = "error";
		private const string KEY_PROGRESS = "progress";
		private const string KEY_SUCCESS = "success";
		private const string TRAIN_SCRIPT_LOCATION = "/samples/scikitScripts/start_scikit_training.py";
		private const string RANDOMFOREST_MODEL = "RandomForest";
        private const string HISTOGRAMBOOSTING_MODEL = "HistogramBoosting";
        private const string PCA_MODEL = "PCA";
        private const string MLPC_MODEL = "MLPC";

        private const string TRAIN_OPERATION = "train";
		private const string OPSETTING_MODELTYPE = "model_name";
		private const string OPSETTING_FEATURE_FILE = "feature_file";
		private const string OPSETTING_LABEL_FILE = "label_file";
		private const string OPSETTING_MODEL_FILE = "model_file";
		private const string OPSETTING_CONFIG_FILE = "config_file";
		private const string OPSETTING_FEATUREIMPORTANCES_FILE = "feature_importances_file";
		private const string OPSETTING_NUMBER_ESTIMATORS = "number_of_estimators";

		/// <summary>
		/// Filled from error lines in the script's output; any entry makes the job fail.
		/// </summary>
		private readonly List<string> errors = new List<string>();
		private readonly StringBuilder output = new StringBuilder();

		private IProgressMonitor m_monitor;
		private readonly Regex loggingRegex;
		private readonly PythonStartInfo startInfo;
		private readonly string pythonPath;
		private readonly string browserStartupPath;
		private bool successMessageReceived;

		public static MLPythonJob CreateTrainingJob(AbstractTrainClassiferJob trainingJob, string pythonEnvLocation = null, string browserStartUpPath = null)
		{
			string model = string.Empty;
			// Maps the model enum to the name the script expects; any unlisted value falls back to
			// RandomForest.
			switch (trainingJob.Model)
			{
				case MLSciKitModel.RandomForest:
                    model = RANDOMFOREST_MODEL;
                    break;
                case MLSciKitModel.MLPC:
                    model = MLPC_MODEL;
					break;
                case MLSciKitModel.HistogramBoosting:
                    model = HISTOGRAMBOOSTING_MODEL;
                    break;
                case MLSciKitModel.PCA:
                    model = PCA_MODEL;
                    break;
                default:
                    model = RANDOMFOREST_MODEL;
                    break;
			}

			JObject jo = new JObject();
			jo[OPSETTING_MODELTYPE] = model;
			jo[OPSETTING_FEATURE_FILE] = trainingJob.FeatureDataPath;
			jo[OPSETTING_LABEL_FILE] = trainingJob.LabelDataPath;
			jo[OPSETTING_MODEL_FILE] = trainingJob.ModelPath;
			jo[OPSETTING_FEATUREIMPORTANCES_FILE] = trainingJob.FeatureImportancesPath;
			jo[OPSETTING_CONFIG_FILE] = trainingJob.JsonConfigPath;
			// The same estimator count is sent on every training.
			jo[OPSETTING_NUMBER_ESTIMATORS] = 100;

			PythonStartInfo pythonStartInfo = new PythonStartInfo()
			{
				Operation = TRAIN_OPERATION,
				Args = jo,
				PythonEnvLocation = pythonEnvLocation,
				BrowserStartUpPath = browserStartUpPath,
			};

			return new MLPythonJob(pythonStartInfo);
		}

		private MLPythonJob(PythonStartInfo startInfo)
		{
			this.startInfo = startInfo;

			// Matches lines such as "calnera:progress=12.5". The key is the shortest text before
			// the first '='. Everything after it, including further '=' signs, is the value.
			loggingRegex = new Regex("^calnera:(?'key'.+?)=(?'value'.*)$",
				RegexOptions.Singleline | RegexOptions.Compiled);

			// Without an explicit location the built-in Python environment is used; likewise the
			// browser's startup path is used to find the script.
			pythonPath = startInfo.PythonEnvLocation ?? ScriptingSupport.Instance.PythonEnvironmentFactory.ForBuiltInPython().Path;
			browserStartupPath = startInfo.BrowserStartUpPath ?? Browser.LocationService.StartupPath;
		}

		public override JobResult run(IProgressMonitor monitor)
		{
			m_monitor = monitor;
			m_monitor.BeginTask(ResourceStrings.ImageML_Task_TrainModel, 100);
			m_monitor.SetWorkDone(0);
			string tempFile = null;

			if (startInfo.Args != null)
			{
				// The argument JSON reaches the script through a file passed with -s rather than
				// on the command line.
				tempFile = Path.GetTempFileName();
				File.WriteAllText(tempFile, startInfo.Args.ToString());
			}

			string execLocation = browserStartupPath + TRAIN_SCRIPT_LOCATION;
			// Example: operation train gives
			// "<startup>/samples/scikitScripts/start_scikit_training.py" -o train -s "<temp
			// file>", with both paths quoted so spaces survive.
			string arguments = $"\"{execLocation}\" -o {startInfo.Operation} -s \"{tempFile}\"";

			var processParam = new ProcessStartInfo
			{
				// Process.Start quotes the file name itself on .NET; Mono takes the quotes as part of the name.
				FileName = pythonPath,
				Arguments = arguments,
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				CreateNoWindow = true
			};

			// Unbuffered output lets progress lines arrive while training runs, and both streams
			// are decoded as UTF-8 to match PYTHONIOENCODING.
			processParam.EnvironmentVariables["PYTHONUNBUFFERED"] = "TRUE";
			processParam.EnvironmentVariables["PYTHONIOENCODING"] = "utf-8";
			processParam.StandardOutputEncoding = Encoding.UTF8;
			processParam.StandardErrorEncoding = Encoding.UTF8;

			try
			{
				successMessageReceived = false;
				using (Process process = new Process())
				{
					process.StartInfo = processParam;
					// Cancelling the monitor kills the process. Kill errors, such as the process
					// having already exited, are ignored, and the exit path then reports Canceled.
					m_monitor.Token.Register(() =>
					{
						try
						{
							process.Kill();
						}
						catch
						{
						}
					});

					process.OutputDataReceived += (sender, e) => HandleStdOut(e?.Data);

					process.Start();
					process.BeginOutputReadLine();
					// Standard output is read asynchronously through the event while standard
					// error is drained here, so neither pipe is left unread. This call returns
					// once the process closes its error stream.
					var error = process.StandardError.ReadToEnd();
					if (!string.IsNullOrEmpty(error))
					{
						ILogger logger = LogManager.GetLogger(typeof(MLPythonJob));
						logger.Info("Python job output:\r\n" + error + "\r\n");
					}

					// The parameterless wait also lets pending output events finish, so errors and
					// successMessageReceived are final before they are checked.
					process.WaitForExit();
					
					m_monitor.Done();
					// Checked before the exit code, so a killed process reports Canceled rather
					// than Failed.
					if (m_monitor.IsCanceled)
						return JobResult.Canceled;

					ILogger innerLogger = LogManager.GetLogger(typeof(MLPythonJob));
					innerLogger.Info($"Python exit code: {process.ExitCode}\r\n");

					// Exit code zero is not enough on its own: any error line or a missing success
					// line also fails the job.
					if (process.ExitCode != 0 || errors.Any() || !successMessageReceived)
						return JobResult.Failed;

					return JobResult.Successful;
				}
			}
			catch
			{
				// Any failure to start or follow the process, for example a missing Python
				// executable, counts as Failed; the finally block still deletes the argument file.
				return JobResult.Failed;
			}
			finally
			{
				if (tempFile != null)
				{
					File.Delete(tempFile);
				}
			}
		}

		private void HandleStdOut(string text)
		{
			// Null arrives when the stream closes, and empty lines carry nothing to parse.
			if (string.IsNullOrEmpty(text))
				return;

			output.AppendLine(text);

			var match = loggingRegex.Match(text);
			if (match.Success)
			{
				var key = match.Groups["key"].Value;
				var value = match.Groups["value"].Value;
				SetKeyValue(key, value);
			}
		}

		private void SetKeyValue(string key, string value)
		{
			// Keys other than error, progress and success are ignored.
			switch (key)
			{
				case KEY_ERROR:
					{
						if (!string.IsNullOrEmpty(value))
						{
							// The script sends newlines as a literal backslash-n; they are turned
							// back into line breaks here.
							errors.Add(value.Replace("\\n", Environment.NewLine));
						}
						break;
					}
				case KEY_PROGRESS:
					{
						float progress;
						// Parsed with the invariant culture, so "12.5" reads the same under any
						// locale; values that fail to parse are dropped. The parsed number goes to
						// Worked against the 100-unit task.
						if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out progress))
						{
							m_monitor?.Worked(progress);
						}
						break;
					}
				case KEY_SUCCESS:
					{
						successMessageReceived = true;
						break;
					}
			}
		}
	}

	class PythonStartInfo
	{
		public string Operation { get; set; }
		public JObject Args { get; set; }
		public string PythonEnvLocation { get; set; }
		public string BrowserStartUpPath { get; set; }
	}
}
