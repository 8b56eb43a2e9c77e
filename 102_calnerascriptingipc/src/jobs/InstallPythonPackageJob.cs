/*
 * Runs pip inside a chosen external Python environment to install a single wheel file as a
 * three-step job, then reports a summary and a detailed log through an optional completion
 * callback. PythonPackageInstallJob.run calls InstallIt, which moves a TestContext through the
 * steps and launches each pip command through the base class's RunPythonCommandWithProcessStart.
 * That helper polls the progress monitor while the child process runs and kills the process on
 * cancellation. ProgressMonitorStopOnBrowserExit wraps another monitor so that a browser shutdown
 * also counts as cancellation, while all progress calls go on to the wrapped monitor.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Diagnostics;

namespace calnera.scripting.ipc.jobs
{
	/// <summary>
	/// Adds a second cancellation source to an existing monitor: every progress member forwards to
	/// the parent, while IsCanceled and Token also become true when the browser shuts down. Callers
	/// must Dispose it to unregister the shutdown handler and release both token sources.
	/// </summary>
	class ProgressMonitorStopOnBrowserExit : calnera.ImageAbstraction.IProgressMonitor, calnera.ImageAbstraction.ICancelMonitor, IDisposable
	{
		calnera.ImageAbstraction.IProgressMonitor parent;
		System.Threading.CancellationTokenSource ourTokenSource;
		System.Threading.CancellationTokenSource joinedTokenSource;

		public ProgressMonitorStopOnBrowserExit(calnera.ImageAbstraction.IProgressMonitor parent)
		{
			this.parent = parent;

			ourTokenSource = new System.Threading.CancellationTokenSource();
			// The linked source is cancelled as soon as either our own source or the parent's
			// token is cancelled, so Token reflects both causes.
			joinedTokenSource = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ourTokenSource.Token, parent.Token);

			// The handler stays registered until Dispose removes it.
			Browser.Shutdown += Browser_Shutdown;
		}

		public void Dispose()
		{
			Browser.Shutdown -= Browser_Shutdown;
			joinedTokenSource.Dispose();
			ourTokenSource.Dispose();
		}

		private void Browser_Shutdown(object sender, EventArgs e)
		{
			try
			{
				// Cancel our own CTS.
				ourTokenSource.Cancel();
			}
			catch { } // termination might be already in progress.
		}



		// delegate to parent

		public event calnera.ImageAbstraction.ProgressChangedEventHandler ProgressChanged
		{
			add { parent.ProgressChanged += value; }
			remove { parent.ProgressChanged -= value; }
		}

		public string Task { get { return parent.Task; } set { parent.Task = value; } }
		public string SubTask { get { return parent.SubTask; } set { parent.SubTask = value; } }
		public double TotalWork { get { return parent.TotalWork; } }
		public double WorkDone { get { return parent.WorkDone; } }
		public int Percentage { get { return parent.Percentage; } }
		public double Progress { get { return parent.Progress; } }
		public void BeginTask(double totalWork) { parent.BeginTask(totalWork); }
		public void BeginTask(string task, double totalWork) { parent.BeginTask(task, totalWork); }
		public void Done() { parent.Done(); }
		public void SetWorkDone(double workDone) { parent.SetWorkDone(workDone); }
		public void Worked() { parent.Worked(); }
		public void Worked(double increment) { parent.Worked(increment); }
		/// <summary>
		/// Checks both sides directly, so a cancelled parent and a browser shutdown each report
		/// true.
		/// </summary>
		public bool IsCanceled { get { return parent.IsCanceled || ourTokenSource.IsCancellationRequested; } }
		public System.Threading.CancellationToken Token { get { return this.joinedTokenSource.Token; } }
	}

	// ---------------------------------------

	abstract class PythonPackageBaseJob : calnera.browser.jobs.Job
	{
		public const string PipPackageName = "calnera.Vision4d"; 



		/// <summary>
		/// Tracks a sequence of named steps: StepStart labels the monitor task, and each Report
		/// method records the outcome in SummaryMsg and ForDetails and then advances the step
		/// counter, which becomes the monitor's work done.
		/// </summary>
		protected class TestContext
		{
			public TestContext(calnera.ImageAbstraction.IProgressMonitor monitor)
			{
				this.Monitor = monitor;
			}	

			public calnera.ImageAbstraction.IProgressMonitor Monitor { get; }

			public void StepStart(string stepName)
			{
				this.StepName = stepName;
				// StepsCompleted counts from zero, so the first step shows as "Step 1: ...".
				this.Monitor.Task = $"Step {StepsCompleted + 1}: {stepName}...";
			}

			void StepCompleted()
			{
				StepsCompleted++;
				// Work done equals the number of finished steps, e.g. 2 after the second report,
				// measured against the total set by BeginTask.
				this.Monitor.SetWorkDone(StepsCompleted);
			}

			public string StepName { get; private set; }
			public int StepsCompleted { get; private set; }

			/// <summary>
			/// Holds the text of the last reported step and stays "Internal error" until a Report
			/// method runs.
			/// </summary>
			public string SummaryMsg = "Internal error";
			public readonly System.Text.StringBuilder ForDetails = new System.Text.StringBuilder();

			public void ReportStepSuccess()
			{
				SummaryMsg = "Success: " + StepName + ".";
				ForDetails.AppendLine("Success: " + StepName);
				StepCompleted();
			}

			public void ReportStepDoneWithoutJudgingItsResult()
			{
				SummaryMsg = StepName + ".";
				ForDetails.AppendLine(StepName);
				StepCompleted();				
			}

			public void ReportStepFailure()
			{
				SummaryMsg = "Failed: " + StepName + ".";
				ForDetails.Append("Failed: ").AppendLine(StepName);
				StepCompleted();
			}

			/// <summary>
			/// Appends the exit code and each non-blank stream between BEGIN/END markers with
			/// trailing line breaks trimmed; a blank line is added only when more steps follow,
			/// which separates the step blocks in the details.
			/// </summary>
			public void AppendStdOutStdErr(string stdOut, string stdErr, int exitCode, bool moreStepsToCome)
			{
				ForDetails.Append("Process ended with exit code ").Append(exitCode).AppendLine();

				if (!string.IsNullOrWhiteSpace(stdOut))
				{
					ForDetails.AppendLine("---- BEGIN StdOut ----");
					ForDetails.AppendLine(stdOut.TrimEnd('\r', '\n'));
					ForDetails.AppendLine("---- END StdOut ----");
				}
				if (!string.IsNullOrWhiteSpace(stdErr))
				{
					ForDetails.AppendLine("---- BEGIN StdErr ----");
					ForDetails.AppendLine(stdErr.TrimEnd('\r', '\n'));
					ForDetails.AppendLine("---- END StdErr ----");
				}
				if (string.IsNullOrWhiteSpace(stdOut) && string.IsNullOrWhiteSpace(stdErr))
				{
					ForDetails.AppendLine("StdOut and StdErr are empty.");
				}
				if (moreStepsToCome)
				{
					ForDetails.AppendLine();
				}
			}
		}


		protected abstract ILogger Log { get; }
		

		/// <summary>
		/// Launches the environment's command without a shell, collects stdout and stderr
		/// asynchronously, and waits for exit or cancellation. Returns true only if the monitor is
		/// not cancelled at the end; a non-zero exit code still returns true, so callers must check
		/// exitCode. A failed start and other exceptions return false with exitCode -1 and an
		/// explanation in the output strings.
		/// </summary>
		protected bool RunPythonCommandWithProcessStart(calnera.ImageAbstraction.IProgressMonitor monitor, scripting.ipc.pythonenvironment.IIPCEnvironment python, out string stdOut, out string stdErr, out int exitCode, scripting.ipc.pythonenvironment.PythonStartCommand cmd)
		{
			try
			{
				System.Diagnostics.ProcessStartInfo procStartInfo = new System.Diagnostics.ProcessStartInfo();

				string tmpFile;
				// The environment supplies the executable, the working directory and the argument
				// string, and is given the temp path to use.
				python.ApplyForRun(Path.GetTempPath(), cmd, out tmpFile, out var workDir, out string argsAsString);
				procStartInfo.FileName = tmpFile;
				procStartInfo.WorkingDirectory = workDir;
				procStartInfo.Arguments = argsAsString;

				// Redirecting the output streams requires UseShellExecute to be false.
				procStartInfo.UseShellExecute = false;
				procStartInfo.RedirectStandardOutput = true;
				procStartInfo.RedirectStandardError = true;

				procStartInfo.CreateNoWindow = true;

				// the DataReceived events are called from other threads,
				// so beware of concurrent access
				var storeStdOut = new System.Text.StringBuilder();
				var storeStdErr = new System.Text.StringBuilder();

				System.Diagnostics.Process process;

				try
				{
					process = System.Diagnostics.Process.Start(procStartInfo);
				}
				catch (Exception ex)
				{
					Log4NetCompatibility.Info(Log, ex);
					stdOut = "Could not start process: " + ex.Message;
					// Records what was attempted, so the details show the exact executable,
					// arguments and folder.
					stdErr = $"Starting '{procStartInfo.FileName}'{Environment.NewLine}with args '{procStartInfo.Arguments}'{Environment.NewLine}in '{procStartInfo.WorkingDirectory}'{Environment.NewLine}failed.";
					exitCode = -1;
					return false;
				}

				using (process)
				{
					process.OutputDataReceived += (object o, DataReceivedEventArgs arg) =>
					{
						storeStdOut.AppendLine(arg.Data);
					};
					process.BeginOutputReadLine();

					process.ErrorDataReceived += (object o, DataReceivedEventArgs arg) =>
					{
						storeStdErr.AppendLine(arg.Data);
					};
					process.BeginErrorReadLine();

					// Polls every 100 ms, so a cancellation is noticed within about that interval
					// even while the process keeps running.
					while (!process.HasExited && !monitor.IsCanceled) { System.Threading.Thread.Sleep(100); }

					if (!process.HasExited)
					{
						Log4NetCompatibility.Info(Log, "Killing process");
						// Reached only on cancellation; exitCode -1 stands where no real exit code
						// exists, and the method then returns false because the monitor is
						// cancelled.
						process.Kill();
						exitCode = -1;
					}
					else
					{
						// The parameterless wait also lets the asynchronous output readers finish.
						process.WaitForExit();
						exitCode = process.ExitCode;
					}
				}

				stdOut = storeStdOut.ToString();
				stdErr = storeStdErr.ToString();

				return !monitor.IsCanceled;
			}
			catch (Exception ex)
			{
				Log4NetCompatibility.Warn(Log, ex);
				stdOut = string.Empty;
				stdErr = "Python start problem: " + ex.Message;
				exitCode = -1;
				return false;
			}
		}
	}

	// ---------------------------------------

	class PythonPackageInstallJob : PythonPackageBaseJob
	{
		static readonly ILogger TheLog = LogManager.GetLogger(typeof(PythonPackageInstallJob));

		readonly scripting.ipc.pythonenvironment.IIPCEnvironment pythonEnvironment;
		/// <summary>
		/// May be null; every invocation uses ?. so that the job then reports nothing.
		/// </summary>
		readonly calnera.browser.PythonPackageChangeCompletedHandler completedOrNull;

		protected override ILogger Log { get { return TheLog; } }

		public PythonPackageInstallJob(scripting.ipc.pythonenvironment.IIPCEnvironment installHere, calnera.browser.PythonPackageChangeCompletedHandler completedOrNull)
		{
			this.pythonEnvironment = installHere;
			Name = "Install calnera Python Package";
			this.completedOrNull = completedOrNull;
		}

		/// <summary>
		/// Runs the install and always reports through the callback. A cancellation overrides the
		/// outcome to failure with a cancellation message. JobResult.OK is returned even when the
		/// install failed; ERROR is returned only when an exception escapes.
		/// </summary>
		public override calnera.browser.jobs.JobResult run(calnera.ImageAbstraction.IProgressMonitor monitor)
		{
			try
			{
				string theSummaryMsg = string.Empty;
				string theDetailsMsg = string.Empty;

				bool installSucceeded = InstallIt(monitor, pythonEnvironment, out theSummaryMsg, out theDetailsMsg);

				if (monitor.IsCanceled)
				{
					installSucceeded = false;
					theSummaryMsg = "Installation was cancelled by user.";
					theDetailsMsg = theDetailsMsg + Environment.NewLine + "Installation was cancelled by user.";
				}

				if (monitor.IsCanceled)
				{
					monitor.Task = "Installation cancelled. Reporting result.";
				}
				else
				{
					monitor.Task = "Installation completed. Reporting result.";
				}

				completedOrNull?.Invoke(new calnera.browser.PythonPackageChangeCompletedArgs(pythonEnvironment, installSucceeded, theSummaryMsg, theDetailsMsg));
				return calnera.browser.jobs.JobResult.OK;
			}
			catch (Exception ex)
			{
				Log4NetCompatibility.Error(Log, ex);
				completedOrNull?.Invoke(new calnera.browser.PythonPackageChangeCompletedArgs(pythonEnvironment, false, "Internal error", ex.Message));
				return calnera.browser.jobs.JobResult.ERROR;
			}
		}



		/// <summary>
		/// Runs three steps: pip show and pip uninstall, whose results are logged but not judged,
		/// then pip install of the single wheel in the wheel folder. Returns true only when the
		/// install command ran without cancellation and exited with 0; the summary and details are
		/// built for the caller either way.
		/// </summary>
		bool InstallIt(calnera.ImageAbstraction.IProgressMonitor monitor, scripting.ipc.pythonenvironment.IIPCEnvironment pythonEnvironment, out string theSummaryMsg, out string theDetailsMsg)
		{
			try
			{
				// Built-in Python is rejected; the exception is caught below and becomes the
				// internal-error result.
				if (pythonEnvironment.Type == TeltaTec.Scripting.PythonEnvironment.PythonEnvironmentType.BuiltIn)
				{
					throw new ArgumentException("Not supported for built-in Python");
				}

				var testCtx = new TestContext(monitor);

				// The total of 3 matches the three steps; the 0.3 set next shows early progress
				// until the first step completes and sets work done to 1.
				monitor.BeginTask(3);

				const string testCmd = "-m pip show " + PipPackageName;
				monitor.SetWorkDone(0.3);

				testCtx.StepStart("Show package status before install");

				RunPythonCommandWithProcessStart(monitor, pythonEnvironment,
					out string stepStdOut, out string stepStdErr, out int stepExitCode,
					scripting.ipc.pythonenvironment.PythonStartCommand.GeneralCommand(testCmd));

				testCtx.ReportStepDoneWithoutJudgingItsResult();

				testCtx.AppendStdOutStdErr(stepStdOut, stepStdErr, stepExitCode, moreStepsToCome: true);




				// Removing any installed copy first means the following pip install does not skip
				// a package that is already present.
				const string UninstallCmd = "-m pip uninstall --yes " + PipPackageName;

				testCtx.StepStart("Prepare package installation");

				RunPythonCommandWithProcessStart(monitor, pythonEnvironment,
					out string stdOut, out string stdErr, out int preInstallUninstallExitCode,
					scripting.ipc.pythonenvironment.PythonStartCommand.GeneralCommand(UninstallCmd));

				testCtx.ReportStepDoneWithoutJudgingItsResult();

				testCtx.AppendStdOutStdErr(stdOut, stdErr, preInstallUninstallExitCode, moreStepsToCome: true);



				bool result = false;
				bool maybeProblems = false;
				bool localPackageFileNotFoundMsg = false;



				testCtx.StepStart("Install Python package");


				string pathToWHLFile = BuiltInPythonLocations.FolderForWHLFiles;
				string[] wheelFilesInFolder;

				if (System.IO.Directory.Exists(pathToWHLFile))
				{
					wheelFilesInFolder = System.IO.Directory.GetFiles(pathToWHLFile, "*.whl");
				}
				else
				{
					wheelFilesInFolder = new string[0];
				}


				// Exactly one wheel is required; with zero or several wheels the step fails
				// without running pip, and both cases set localPackageFileNotFoundMsg.
				if (wheelFilesInFolder.Length == 1)
				{
					string path = wheelFilesInFolder[0];
					string installCmd = "-m pip install \"" + path + "\"";


					// Failure here covers cancellation, a process that could not start, and a
					// non-zero pip exit code.
					if (!RunPythonCommandWithProcessStart(monitor, pythonEnvironment,
						out stdOut, out stdErr, out var exitCode,
						scripting.ipc.pythonenvironment.PythonStartCommand.GeneralCommand(installCmd)) || exitCode != 0)
					{
						testCtx.ReportStepFailure();

						testCtx.AppendStdOutStdErr(stdOut, stdErr, exitCode, moreStepsToCome: false);
					}
					else
					{
						testCtx.ReportStepSuccess();

						testCtx.ForDetails.AppendLine($"Installing Python package file with '{installCmd}'");
						testCtx.AppendStdOutStdErr(stdOut, stdErr, exitCode, moreStepsToCome: false);

						result = true;
						// Output on stderr after a successful exit downgrades the summary to
						// "succeeded, with warnings".
						if (!string.IsNullOrWhiteSpace(stdErr))
						{
							maybeProblems = true;
						}
					}
				}
				else
				{
					if (wheelFilesInFolder.Length == 0)
					{
						localPackageFileNotFoundMsg = true;
						testCtx.ReportStepFailure();
						testCtx.SummaryMsg += " Python package file not found.";
						testCtx.ForDetails.AppendLine($"Found no Python package file in '{pathToWHLFile}'.");
					}
					else
					{
						localPackageFileNotFoundMsg = true;
						testCtx.ReportStepFailure();
						testCtx.SummaryMsg += " More than one Python package file found.";
						testCtx.ForDetails.AppendLine("Found more than one Python package file:");
						foreach (var name in wheelFilesInFolder)
						{
							testCtx.ForDetails.Append(" ");
							testCtx.ForDetails.AppendLine(name);
						}
					}
				}

				// The target environment's short description ends the details in every outcome.
				testCtx.ForDetails.AppendLine().Append("Target: ").Append(pythonEnvironment.ShortInfo);

				if (result)
				{
					if (maybeProblems)
					{
						theSummaryMsg = "Installing the Python package succeeded, with warnings.";
					}
					else
					{
						theSummaryMsg = "Installing the Python package succeeded.";
					}
				}
				else
				{
					theSummaryMsg = "Installing the Python package failed.";
					if (localPackageFileNotFoundMsg)
					{
						theSummaryMsg += " Local package file not found.";
					}
				}

				theDetailsMsg = testCtx.ForDetails.ToString();

				return result;
			}
			catch (Exception ex)
			{
				// Every exception, including the rejection of built-in Python, ends here; the
				// caller gets only a pointer to the error log, not the exception text.
				Log4NetCompatibility.Warn(Log, "InstallPythonPackage failed", ex);
				theSummaryMsg = "InstallPythonPackage had an internal error";
				theDetailsMsg = "See error.log for details.";
				return false;
			}
		}

	}
}
