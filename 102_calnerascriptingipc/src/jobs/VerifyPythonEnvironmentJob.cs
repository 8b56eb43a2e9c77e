/*
 * Checks whether a Python environment can work with calnera Pro by running up to seven test
 * scripts and judging each one by marker strings in its captured stdout. The scripts live under
 * the built-in site-packages folder but run with the tested environment. Two helpers run them:
 * RunScriptWithProcessStart launches the interpreter directly, and RunScriptIntegratedWithIPC goes
 * through IPCScriptStarter. A nested TestContext keeps the shared state: progress, the AllOK flag,
 * the running summary, the details text and flags that later steps depend on. RunCore builds the
 * result and applies cancellation. run passes that result to the optional callback and maps it to
 * a JobResult.
 */
using System;
using System.Text;
using calnera.ImageAbstraction;
using calnera.browser.jobs;
using calnera.scripting.ipc.start;
using calnera.scripting.ipc.pythonenvironment;
using System.Linq;
using System.IO;
using System.Diagnostics;
using TeltaTec.Scripting.PythonEnvironment;
using Microsoft.Extensions.Logging;
using calnera.scripting.ipc.preferences;

namespace calnera.scripting.ipc.jobs
{
  /// <summary>
  /// Job for testing a Python environment for use with calnera Pro
  /// </summary>
  internal class VerifyPythonEnvironmentJob : Job
  {
    /// <summary>
    /// Logger for this class
    /// </summary>
    private static readonly ILogger Log = LogManager.GetLogger(typeof(VerifyPythonEnvironmentJob));

    /// <summary>
    /// The environment under test; both script runners start their processes with it.
    /// </summary>
    private readonly IIPCEnvironment pythonEnvironment;

    /// <summary>
    /// Optional; run invokes it with the result only when it is not null.
    /// </summary>
    private readonly browser.PythonEnvironmentTestCompletedHandler completedOrNull;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="testThis"></param>
    public VerifyPythonEnvironmentJob(IIPCEnvironment testThis, browser.PythonEnvironmentTestCompletedHandler completedOrNull) 
    {
      this.pythonEnvironment = testThis;
      Name = "Python Compatibility Test";
      this.completedOrNull = completedOrNull;
    }

    /// <summary>
    /// Main job.
    /// </summary>
    /// <param name="monitor"></param>
    /// <returns></returns>
    public override JobResult run(IProgressMonitor monitor)
    {
      // RunCore builds the result without touching the callback, so it can be called on its own;
      // run adds the callback and the JobResult mapping.
      var rslt = RunCore(monitor);
      this.completedOrNull?.Invoke(rslt);
      // Cancellation takes precedence: a canceled run returns Canceled before success is even
      // looked at.
      if (!monitor.IsCanceled)
      {
        if (!rslt.OverallSuccess)
        {
          return JobResult.Failed;
        }
        return JobResult.Successfull;
      }
      return JobResult.Canceled;
    }

    /// <summary>
    /// Runs the test and builds its result.
    /// </summary>
    public browser.PythonEnvironmentTestCompletedArgs RunCore(IProgressMonitor monitor)
    {
      try
      {
        // VerifyPythonCompatibility catches its own exceptions and returns false with an
        // internal-error summary, so the outer catch here covers only the steps after it.
        bool overallSuccess = VerifyPythonCompatibility(monitor, out string theSummaryMsg, out string theDetailsMsg, out bool canStartPythonNoMatterWhatElseFails);

        // Note: The Python subprocess can be aborted by the process monitor's Cancel button.
        //       And the subprocess will naturally report a different stdout.
        //       When we are canceled we want to report:
        //       - OverallSuccess = false
        //       - SummaryMsg = "Test was cancelled by user."
        if (monitor.IsCanceled)
        {
          overallSuccess = false;
          theSummaryMsg = "Test was cancelled by user.";
          theDetailsMsg += System.Environment.NewLine + "Test was cancelled by user.";
        }

        if (monitor.IsCanceled)
        {
          monitor.Task = "Test cancelled. Reporting result.";
          // A canceled test also claims that Python cannot be started, because the step results
          // may be incomplete.
          canStartPythonNoMatterWhatElseFails = false;
          overallSuccess = false;
        }
        else
        {
          monitor.Task = "Test completed. Reporting result.";
        }


        return new browser.PythonEnvironmentTestCompletedArgs(
          pythonEnvironment, overallSuccess, theSummaryMsg, theDetailsMsg, canStartPythonNoMatterWhatElseFails);
      }
      catch (Exception e)
      {
        Log.Error(e);
        // Exception path: failure, the exception message as details, and canStartPython false.
        return new browser.PythonEnvironmentTestCompletedArgs(
          pythonEnvironment, false, "Internal error", e.Message, false);
      }
    }

    /// <summary>
    /// Verify Python support 
    /// </summary>
    /// <param name="monitor"></param>
    /// <param name="theSummaryMsg"></param>
    /// <param name="theDetailsMsg"></param>
    /// <param name="canStartPython"></param>
    /// <returns></returns>
    private bool VerifyPythonCompatibility(IProgressMonitor monitor, out string theSummaryMsg, out string theDetailsMsg, out bool canStartPython)
  {
    try
    {
        // Just to be sure for a DEV
        ScriptingSupportForIPC.IPCScriptRunner.GenerateCodeLocallyForDevelopers();

      // One context per run; it owns the step counter, so the steps below must report in order.
      TestContext helper = new TestContext(monitor);
      // Evaluates to 7, one unit per step. Every step below ends in exactly one Report or SkipStep
      // call, each of which advances the counter. Progress therefore goes from 0.3 through 1 to 7,
      // and adding or removing a step needs this count changed too.
      monitor.BeginTask(/*steps*/Enumerable.Count(Enumerable.Repeat(0,7)));
      monitor.SetWorkDone(0.3);
      {
        helper.StepStart("Python interpreter start 1/2");
        // The first start launches the tested interpreter as a plain process, without IPC.
        // pythonStart returns the command line used, which is shown indented in the details on
        // every branch.
        if (!RunScriptWithProcessStart(monitor, pythonEnvironment, out string stdOut, out string stdErr, out string pythonStart, "calnera", "private", "test", "TestPythonStep1.py"))
        {
          // When we cannot start the python. The story is quite complex here to give more precise Test messages.
          helper.ReportStepStartError();
          // pythonStart is empty when the script file is missing or the helper failed before
          // building the command.
          if(!string.IsNullOrEmpty(pythonStart))
          {
            pythonStart = AddIndentation(pythonStart,"  ");
            helper.ForDetails.AppendLine(pythonStart);
          }
          helper.AppendStdOutStdErr(stdOut, stdErr, moreStepsToCome: true);
        }
        else if (stdOut.Contains("ARIVISTEST_PYTHON_START_OK"))
        {
          helper.ReportStepSuccess();
          if (!string.IsNullOrEmpty(pythonStart))
          {
            pythonStart = AddIndentation(pythonStart, "  ");
            helper.ForDetails.AppendLine(pythonStart);
          }
        }
        else
        {
          helper.ReportStepFailure();
          if (!string.IsNullOrEmpty(pythonStart))
          {
            pythonStart = AddIndentation(pythonStart, "  ");
            helper.ForDetails.AppendLine(pythonStart);
          }
          helper.AppendStdOutStdErr(stdOut, stdErr, moreStepsToCome: true);
        }

        helper.StepStart("Python interpreter start 2/2");
        // Only this call passes true, so the starter's hint messages are mixed into the captured
        // output shown to the user when the IPC start fails.
        if (!RunScriptIntegratedWithIPC(monitor, true, out string stdOut2, out string stdErr2, "calnera", "private", "test", "TestPythonStep1.py"))
        {
          helper.ReportStepStartError();
          helper.AppendStdOutStdErr(stdOut2, stdErr2, moreStepsToCome: true);
        }
        else if (stdOut2.Contains("ARIVISTEST_PYTHON_START_OK"))
        {
          // Only this IPC start sets BasicPythonStartOK, not the plain start in step 1; the flag
          // is returned as canStartPython.
          helper.BasicPythonStartOK = true;
          helper.ReportStepSuccess();
        }
        else
        {
          helper.ReportStepFailure();
          helper.AppendStdOutStdErr(stdOut2, stdErr2, moreStepsToCome: true);
        }


        helper.StepStart("Python version");
        if (!RunScriptIntegratedWithIPC(monitor, false, out string stdOut3, out string stdErr3, "calnera", "private", "test", "TestPythonStep2.py"))
        {
          helper.ReportStepStartError();
          helper.AppendStdOutStdErr(stdOut3, stdErr3, moreStepsToCome: true);
        }
        else if(stdOut3.Contains("ARIVISTEST_PYTHON_VERSION_OK"))
        {
          helper.ReportStepSuccess();
          if(stdOut3.Contains("sys.version_info="))
          {
            string detectedPython = "<none>";
            if (stdOut3.Contains("sys.version_info="))
            {
              // The version is the text between the prefix and the OK marker. For example, stdout
              // "sys.version_info=(3, 9, 7)" followed by a newline and the marker gives "(3, 9,
              // 7)" once the trailing newline is trimmed.
              int startPos = stdOut3.IndexOf("sys.version_info=") + "sys.version_info=".Length;
              int endPos = stdOut3.IndexOf("ARIVISTEST_PYTHON_VERSION_OK");
              detectedPython = TrimFinalNewLine(stdOut3.Substring(startPos, endPos - startPos));
            }
            helper.ForDetails.Append("  Detected Python version: ").AppendLine(detectedPython);
          }
        }
        else
        {
          helper.ReportStepFailure();
          helper.AppendStdOutStdErr(stdOut3, stdErr3, moreStepsToCome: true);
        }


        helper.StepStart("Required packages");
        if (!RunScriptIntegratedWithIPC(monitor, false, out string stdOut4, out string stdErr4, "calnera", "private", "test", "TestPythonStep3.py"))
        {
          helper.ReportStepStartError();
          helper.AppendStdOutStdErr(stdOut4, stdErr4, moreStepsToCome: true);
        }
        else
        {
          // Each package is reported by its own marker, so a missing marker means that package is
          // missing.
          bool foundPackage_pywin32 = stdOut4.Contains("ARIVISTEST_PACKAGE_PYWIN32");
          bool foundPackage_numpy = stdOut4.Contains("ARIVISTEST_PACKAGE_NUMPY");
          bool foundPackage_arivisv1 = stdOut4.Contains("ARIVISTEST_PACKAGE_CALNERA_1");
          bool foundPackage_arivisv2 = stdOut4.Contains("ARIVISTEST_PACKAGE_CALNERA_2");
          bool foundVersion_arivisv = stdOut4.Contains("ARIVISTEST_PACKAGE_CALNERA_VERSION");

          // PackagesOK needs all four package markers but not the version marker. It can therefore
          // be true while this step fails because the versions do not match.
          if (foundPackage_pywin32 && foundPackage_numpy && foundPackage_arivisv1 && foundPackage_arivisv2)
          {
            helper.PackagesOK = true;
            if (foundVersion_arivisv)
            {
              helper.ReportStepSuccess();
            }
            else
            {
              helper.ReportStepFailure();
            }
          }
          else
          {
            helper.ReportStepFailure();
          }
          helper.ForDetails.Append("  Package pywin32: ").AppendLine(PackageStatusToString(foundPackage_pywin32));
          helper.ForDetails.Append("  Package numpy: ").AppendLine(PackageStatusToString(foundPackage_numpy));
          // The version note is only added when the calnera package itself was found.
          helper.ForDetails.Append("  Package calnera: ").AppendLine(PackageStatusToString(foundPackage_arivisv1) + (foundPackage_arivisv1 ? (foundVersion_arivisv ? ", versions match" : ", versions don't match") : string.Empty));
          helper.ForDetails.Append("  Packages from V4D plugins: ").AppendLine(PackageStatusToString(foundPackage_arivisv2));
        }

        helper.StepStart("Connect to calnera Pro");
        if (!RunScriptIntegratedWithIPC(monitor, false, out string stdOut5, out string stdErr5, "calnera", "private", "test", "TestPythonStep4.py"))
        {
          helper.ReportStepStartError();
          helper.AppendStdOutStdErr(stdOut5, stdErr5, moreStepsToCome: true);
        }
        else if (stdOut5.Contains("ARIVISTEST_CONNECT"))
        {
          // BasicConnectSucceeds gates steps 6 and 7; without it both are skipped.
          helper.BasicConnectSucceeds = true;
          helper.ReportStepSuccess();

          // Ok, everything is fine and supported.
          // But Version check could fail if someone tweaks the calnera Pro version check.

          // This path is the typical but negative case when the python is too old out of the box.
          if (!helper.PackagesOK)
          {
            // A success with missing packages means the summary at this point is the earlier
            // failure, since ReportStepSuccess does not overwrite it after a failure; the cause is
            // appended.
            helper.SummaryMsg = helper.SummaryMsg + " Required packages missing.";
          }
        }
        else
        {
          helper.ReportStepFailure();
          // The summary names the earliest likely cause: no Python start first, then missing
          // packages.
          if (!helper.BasicPythonStartOK)
          {
            helper.SummaryMsg = helper.SummaryMsg + " Cannot start Python.";
          }
          else if (!helper.PackagesOK)
          {
            helper.SummaryMsg = helper.SummaryMsg + " Required packages missing.";
          }
          helper.AppendStdOutStdErr(stdOut5, stdErr5, moreStepsToCome: true);
        }

        if (helper.BasicConnectSucceeds)
        {
        // Runs only after a plain connect succeeded.
        helper.StepStart("Connect to calnera Pro with strict version check");
        if (!RunScriptIntegratedWithIPC(monitor, false, out string stdOut6, out string stdErr6, "calnera", "private", "test", "TestPythonStep5.py"))
        {
          helper.ReportStepStartError();
          helper.AppendStdOutStdErr(stdOut6, stdErr6, moreStepsToCome: true);
          // A start error here adds an extra blank line to the details.
          helper.ForDetails.AppendLine();
        }
        else if (stdOut6.Contains("ARIVISTEST_CONNECT"))
        {
          helper.ReportStepSuccess();
        }
        else
        {
          helper.ReportStepFailure();
          helper.AppendStdOutStdErr(stdOut6, stdErr6, moreStepsToCome: true);
         }
        }
        else
        {
          // Counts the step for progress without adding any text to the details.
          helper.SkipStep();
        }

        // Step 7 also needs the preference that allows external connections.
        if (helper.BasicConnectSucceeds && IPCPreferences.AllowExternalConnections)
        {
          helper.StepStart("Establish debug connection to calnera Pro");

          // Snapshot taken before step 7, to tell whether this step alone turned AllOK false.
          var currentOK = helper.AllOK;
          var currentSummary = helper.SummaryMsg;
          // Runs the same connect script as step 5, but as a standalone process outside the IPC
          // starter.
          if (!RunScriptWithProcessStart(monitor, pythonEnvironment, out string stdOut7, out string stdErr7, out string lunchHint, "calnera", "private", "test", "TestPythonStep4.py"))
          {
            helper.ReportStepStartError();
            // Needs to be false. Because this is a test for external whech is currently unsupported. Running the test would be open other important features.
            // How ever we cannot judge this hard now so the internal context is tweaked to adapt the ForDetails text.
            helper.AppendStdOutStdErr(stdOut7, stdErr7, moreStepsToCome: false);
          }
          else if (stdOut7.Contains("ARIVISTEST_CONNECT"))
          {
            helper.ReportStepSuccess();
          }
          else
          {
            helper.ReportStepFailure();
            // Needs to be false. Because this is a test for external whech is currently unsupported. Running the test would be open other important features.
            // How ever we cannot judge this hard now so the internal context is tweaked to adapt the ForDetails text.
            helper.AppendStdOutStdErr(stdOut7, stdErr7, moreStepsToCome: false);
          }

          // When step works but test result is AllOK=false due to the test file pollution then adapt text.
          if (currentOK && !helper.AllOK)
          {
            // If only this step failed, the summary from before step 7 is restored with a note.
            // Example: steps 1 to 6 pass and step 7 fails, giving "Success: Connect to calnera Pro
            // with strict version check. But debugging might be limited.", while the method still
            // returns false.
            helper.SummaryMsg = currentSummary + " But debugging might be limited.";
          }
        }
        else
        {
          helper.SkipStep();
        }
      }


      // The target description is appended after all steps, so it ends the details text.
      helper.ForDetails.AppendLine().Append("Target: ").Append(pythonEnvironment.ShortInfo);
      if (helper.AllOK)
      {
        theSummaryMsg = "All tests succeeded.";
      }
      else
      {
        // After any failure, SummaryMsg holds the latest failure plus any notes appended after it.
        theSummaryMsg = helper.SummaryMsg;
      }
      theDetailsMsg = helper.ForDetails.ToString();
      // Taken from step 2 only, so it can be true while the overall test fails.
      canStartPython = helper.BasicPythonStartOK;
      return helper.AllOK;
    }
    catch (Exception e)
    {
      // The exception goes only to the log; the summary and details are fixed texts.
      Log.Warn("Verify failed", e);
      theSummaryMsg = "Verification had an internal error";
      theDetailsMsg = "See error.log for details.";
      canStartPython = false;
      return false;
    }
  }

    /// <summary>
    /// Used for test cases that live inside the calnera Pro installation folder.
    /// </summary>
    /// <param name="monitor"></param>
    /// <param name="showInternalHintsForUser"></param>
    /// <param name="stdOut"></param>
    /// <param name="stdErr"></param>
    /// <param name="pathElements"></param>
    /// <returns></returns>
    private bool RunScriptIntegratedWithIPC(IProgressMonitor monitor, bool showInternalHintsForUser, out string stdOut, out string stdErr, params string[] pathElements)
    {
      try
      {
        // Builds the path site-packages/calnera/private/test/<script>; every step script is looked
        // up there.
        var pythonFile = System.IO.Path.Combine(BuiltInPythonLocations.PathToSitePackages,System.IO.Path.Combine(pathElements));
        // A missing file returns false, which callers record as a start error. Developer builds
        // get rebuild instructions appended to stderr.
        if (!File.Exists(pythonFile))
        {
          Log.WarnFormat("Could not start test. File not found: {0}", pythonFile);
          stdOut = string.Empty;
          stdErr = "File not found: " + pythonFile;
          if(calnera.scripting.ipc.pythonenvironment.DeveloperBuild.IsDeveloperBuild) 
          {
            stdErr += System.Environment.NewLine + "Note - you are a developer running a calnera Pro built from source code." + System.Environment.NewLine +
              "To fully rebuild the Python environment + code generation please do the following:" + System.Environment.NewLine +
              "- delete the 'Python3' folder in bin" + System.Environment.NewLine +
              "- delete the 'arivisarivis Pro.exe' file in bin" + System.Environment.NewLine +
              "- build the arivisarivis Pro project" + System.Environment.NewLine +
              "- start this test again";
          }
          return false;
        }
        System.Text.StringBuilder storeStdOut = new System.Text.StringBuilder();
        System.Text.StringBuilder storeStdErr = new System.Text.StringBuilder();
        // The script runs with the tested environment, using the temp folder as working directory.
        var startCfg = new IPCStartInfo(pythonEnvironment, System.IO.Path.GetTempPath(), pythonFile, IPCPreferences.AdvancedExtendPythonPath);
        startCfg.ReceivedOnStdOut += (string msg) =>
        {
          // AppendLine keeps one output line per line; TrimFinalNewLine later removes the newline
          // after the last one.
          storeStdOut.AppendLine(msg);
          Log.InfoFormat("StdOut: {0}", msg);
        };
        startCfg.ReceivedOnStdErr += (string msg) =>
        {
          storeStdErr.AppendLine(msg);
          Log.InfoFormat("StdErr: {0}", msg);
        };

        if (showInternalHintsForUser)
        {
          startCfg.ReceivedHintForStdOut += (string msg) =>
          {
            storeStdOut.AppendLine(msg);
          };
          startCfg.ReceivedHintForStdErr += (string msg) =>
          {
            storeStdErr.AppendLine(msg);
          };
        }

        try
        {
          // The output is read from the builders after Run returns; the handlers above fill them.
          IPCScriptStarter.Run(DiscoverTypesToRun.ResolverOrThrowWhenMissing(), startCfg, new SubProgressMonitor(monitor,1.0));          
        }
        catch(Exception e)
        {
          Log.Error(e);
          // The exception message joins stderr untrimmed, and returning false makes the caller
          // report a start error.
          storeStdErr.AppendFormat("The job failed {0}", e.Message);
          stdOut = TrimFinalNewLine(storeStdOut.ToString());
          stdErr = storeStdErr.ToString();
          return false;
        }
        stdOut = TrimFinalNewLine(storeStdOut.ToString());
        stdErr = TrimFinalNewLine(storeStdErr.ToString());
        // Returns true whenever Run did not throw; whether the script passed is judged by the
        // caller from the markers.
        return true;
      }
      catch (Exception e)
      {
        Log.Warn(e);
        stdOut = string.Empty;
        // Any other failure, such as one while building the path, also reads as a start error.
        stdErr = "Internal calnera Pro error: " + e.Message;
        return false;
      }
    }

    private static string PackageStatusToString(bool foundPackage)
    {
      if (!foundPackage)
      {
        return "missing";
      }
      return "found";
    }

    private static string AddIndentation(string multilinestring, string prependThisOnEveryLine = "  ")
    {
      // Splits on CRLF or LF and rejoins with Environment.NewLine. For example, "a\nb" gives "  a"
      // and "  b" on separate lines; a trailing newline leaves a last line holding only the
      // prefix.
      string[] pythonVerInfoAsList = multilinestring.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
      return string.Join(Environment.NewLine, pythonVerInfoAsList.Select(l => prependThisOnEveryLine + l));
    }

    /// <summary>
    /// Strips linebreak at the end.
    /// </summary>
    /// <param name="stdOutOrErr"></param>
    /// <returns></returns>
    private static string TrimFinalNewLine(string stdOutOrErr) 
    {
      // Surgically remove empty line at end.
      if (stdOutOrErr.EndsWith(Environment.NewLine))
      {
        // Removes at most one Environment.NewLine. For example, "x" followed by two newlines
        // becomes "x" followed by one, and a lone LF where NewLine is CRLF is left in place.
        stdOutOrErr = stdOutOrErr.Substring(0, stdOutOrErr.Length - Environment.NewLine.Length);
      }
      return stdOutOrErr;
    }

    /// <summary>
    /// Used for test cases that live inside the calnera Pro installation folder with unique python environments
    /// that are NOT integraded with calnera Pro.
    /// </summary>
    /// <param name="monitor"></param>
    /// <param name="python"></param>
    /// <param name="stdOut"></param>
    /// <param name="stdErr"></param>
    /// <param name="describeStart"></param>
    /// <param name="pathElements"></param>
    /// <returns></returns>
    private bool RunScriptWithProcessStart(IProgressMonitor monitor, IIPCEnvironment python, out string stdOut, out string stdErr, out string describeStart, params string[] pathElements)
    {
      try
      {
        // Looks in the same test folder as RunScriptIntegratedWithIPC, but starts the script
        // without IPC.
        var pythonFile = System.IO.Path.Combine(BuiltInPythonLocations.PathToSitePackages,System.IO.Path.Combine(pathElements));
        if (!File.Exists(pythonFile))
        {
          Log.WarnFormat("Could not start test. File not found: {0}", pythonFile);
          stdOut = string.Empty;
          stdErr = "File not found: " + pythonFile;
          describeStart = "";
          return false;
        }

        ProcessStartInfo startInfo = new ProcessStartInfo();
        // The environment turns the script into the executable, working directory and arguments to
        // launch.
        python.ApplyForRun(System.IO.Path.GetDirectoryName(pythonFile), PythonStartCommand.ForPythonFile(pythonFile), out string exeCmd, out string workingDir, out string args);
        startInfo.FileName = exeCmd;
        startInfo.WorkingDirectory = workingDir;
        startInfo.Arguments = args;
        // get StdOut and StdErr, but make no sense because of hostFramework=true in *.scripting.ipc.start.runtimeconfig.json
        startInfo.UseShellExecute = false;
        // Redirection only works with UseShellExecute set to false, as set above.
        startInfo.RedirectStandardOutput = true;
        startInfo.RedirectStandardError = true;
        startInfo.CreateNoWindow = true;
        // Set before the start attempt, so callers can show the command even if the start fails.
        describeStart = $"Started '{startInfo.FileName}'{Environment.NewLine}with args '{startInfo.Arguments}'{Environment.NewLine}in '{startInfo.WorkingDirectory}'";

        StringBuilder storeStdOut = new StringBuilder();
        StringBuilder storeStdErr = new StringBuilder();
        Process process;
        try
        {
          process = Process.Start(startInfo);
        }
        catch (Exception e)
        {
          Log.Info(e);
          // On a failed start the reason goes to stdOut and the attempted command to stdErr.
          stdOut = "Could not start process: " + e.Message;
          stdErr = $"Starting '{startInfo.FileName}'{Environment.NewLine}with args '{startInfo.Arguments}'{Environment.NewLine}in '{startInfo.WorkingDirectory}'{Environment.NewLine}failed.";
          return false;
        }
        using (process)
        {
          process.OutputDataReceived += new DataReceivedEventHandler(
            (object o, DataReceivedEventArgs arg) =>
            {
              // Lines are appended without separators, so the captured text is one run-on string;
              // the marker checks with Contains still work on it.
              storeStdOut.Append(arg.Data);
            }
              );
          process.BeginOutputReadLine();

          process.ErrorDataReceived += new DataReceivedEventHandler(
            (object o, DataReceivedEventArgs arg) =>
            {
              storeStdErr.Append(arg.Data);
            }
          );
          process.BeginErrorReadLine();

          // Polls every 100 ms so that a cancel can end a script that hangs.
          while (!process.HasExited && !monitor.IsCanceled)
          {
            System.Threading.Thread.Sleep(100);
          }
          if (!process.HasExited)
          {
            Log.Info("Killing process");
            // On cancel the process is killed rather than waited for.
            process.Kill();
          }
          else
          {
            // The parameterless WaitForExit also waits until the redirected output events are
            // drained, so the builders are complete afterwards.
            process.WaitForExit();
          }
        }
        stdOut = storeStdOut.ToString();
        stdErr = storeStdErr.ToString();
        // A cancel yields false, which callers record as a start error even though output was
        // captured.
        return !monitor.IsCanceled;
      }
      catch (Exception e)
      {
        Log.Warn(e);
        stdOut = string.Empty;
        stdErr = "Script start problem: " + e.Message;
        describeStart = "";
        return false;
      }
    }

    /// <summary>
    /// Collects the state and the report texts of the test steps.
    /// </summary>
    private class TestContext
    {
      /// <summary>
      /// These flags are set by the job's steps, not by the context, and later steps read them to
      /// decide what to run or report.
      /// </summary>
      public bool BasicPythonStartOK;
      public bool PackagesOK;
      public bool BasicConnectSucceeds;

      public IProgressMonitor Monitor { get; }

      public string StepName { get; private set; }

      public int StepsCompleted { get; private set; }

      /// <summary>
      /// Stays "Internal error" until some step reports.
      /// </summary>
      public string SummaryMsg = "Internal error";

      public readonly StringBuilder ForDetails = new StringBuilder();

      /// <summary>
      /// Starts true and is only ever set to false, so one failed step fails the whole test.
      /// </summary>
      public bool AllOK { get; private set; } = true;

      public TestContext(IProgressMonitor monitor)
      {
        Monitor = monitor;
      }

      public void StepStart(string stepName)
      {
        StepName = stepName;
        // The step number shown is StepsCompleted + 1, so skipped steps still count toward the
        // numbering.
        Monitor.Task = $"Step {StepsCompleted + 1}: {stepName}...";
      }

      public void SkipStep()
      {
        // A skip only advances progress; it adds no details and does not affect AllOK.
        StepCompleted();
      }

      public void ReportStepSuccess()
      {
        // The summary follows successes only while nothing has failed, so the first failure's
        // summary survives later successes.
        if (AllOK)
        {
          SummaryMsg = "Success: " + StepName + ".";
        }
        ForDetails.AppendLine("Success: " + StepName);
        StepCompleted();
      }

      public void ReportStepFailure()
      {
        AllOK = false;
        // Each failure replaces the summary, so the latest failure wins and any notes appended
        // earlier are lost.
        SummaryMsg = "Failed: " + StepName + ".";
        ForDetails.Append("Failed: ").AppendLine(StepName);
        StepCompleted();
      }

      public void ReportStepStartError()
      {
        AllOK = false;
        SummaryMsg = "Failed: " + StepName + ". Could not start test script.";
        ForDetails.Append("Failed: ").AppendLine(StepName);
        StepCompleted();
      }

      public void AppendStdOutStdErr(string stdOut, string stdErr, bool moreStepsToCome)
      {
        // Output that is empty or only whitespace is left out of the details completely.
        if (!string.IsNullOrWhiteSpace(stdOut))
        {
          ForDetails.AppendLine("---- BEGIN StdOut from test script ----");
          ForDetails.AppendLine(stdOut);
          ForDetails.AppendLine("---- END StdOut from test script ----");
        }
        if (!string.IsNullOrWhiteSpace(stdErr))
        {
          ForDetails.AppendLine("---- BEGIN StdErr from test script ----");
          ForDetails.AppendLine(stdErr);
          ForDetails.AppendLine("---- END StdErr from test script ----");
        }
        if (moreStepsToCome)
        {
          // A blank line separates this step's block from the next step's text.
          ForDetails.AppendLine();
        }
      }

      private void StepCompleted()
      {
        StepsCompleted++;
        // Passes the absolute number of completed steps, measured against the step count given to
        // BeginTask.
        Monitor.SetWorkDone(StepsCompleted);
      }
    }
  }
}
