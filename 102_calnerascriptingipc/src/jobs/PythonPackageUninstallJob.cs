/*
 * Removes the calnera.Vision4d pip package from a Python environment that is not the built-in one,
 * as a background job, and reports the outcome to an optional callback. run calls UninstallIt,
 * which runs three pip commands in order through the base job's RunPythonCommandWithProcessStart:
 * show, uninstall --yes, then show again. It collects each step's output in a TestContext, and
 * only the uninstall command decides success. run then forces failure if the monitor was canceled,
 * sets the monitor task text and invokes the callback. If run itself throws, it reports "Internal
 * error" with the exception message and returns Failed.
 */
using System;
using calnera.ImageAbstraction;
using calnera.browser.jobs;
using calnera.scripting.ipc.pythonenvironment;
using TeltaTec.Scripting.PythonEnvironment;
using Microsoft.Extensions.Logging;

namespace calnera.scripting.ipc.jobs
{
  /// <summary>
  /// Job for uninstalling the calnera Python package
  /// </summary>
  internal class PythonPackageUninstallJob : PythonPackageBaseJob
  {
    /// <summary>
    /// Logger for this class
    /// </summary>
    private static readonly ILogger TheLog = LogManager.GetLogger(typeof(PythonPackageUninstallJob));

    /// <summary>
    /// Hands the base job this class's static logger.
    /// </summary>
    protected override ILogger Log => TheLog;

    private readonly IIPCEnvironment pythonEnvironment;

    /// <summary>
    /// May be null; every call site uses ?. so no callback is made then.
    /// </summary>
    private readonly browser.PythonPackageChangeCompletedHandler completedOrNull;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="installHere"></param>
    /// <param name="completedOrNull"></param>
    public PythonPackageUninstallJob(IIPCEnvironment installHere, browser.PythonPackageChangeCompletedHandler completedOrNull) 
    {
      // No null check here; a null environment makes UninstallIt throw at the Type check, and its
      // catch turns that into the internal-error summary.
      this.pythonEnvironment = installHere;
      Name = "Uninstall calnera Python Package";
      this.completedOrNull = completedOrNull;
    }

    /// <summary>
    /// Main job.
    /// </summary>
    /// <param name="monitor"></param>
    /// <returns></returns>
    public override JobResult run(IProgressMonitor monitor)
    {
      try
      {
        string theSummaryMsg = string.Empty;
        string theDetailsMsg = string.Empty;
        // UninstallIt catches its own exceptions and then returns false with its own messages, so
        // this line normally does not throw.
        bool overallSuccess = UninstallIt(monitor, pythonEnvironment, out theSummaryMsg, out theDetailsMsg);

        // Note: The uninstall subprocess can be aborted by the process monitor's Cancel button.
        //       The subprocess will naturally report a different stdout.
        //       When we are canceled we will report:
        //       - OverallSuccess = false
        //       - SummaryMsg = "Uninstallation was cancelled by user."
        if (monitor.IsCanceled)
        {
          // A cancel overrides whatever UninstallIt reported, even a successful uninstall finished
          // before the cancel was noticed.
          overallSuccess = false;
          theSummaryMsg = "Uninstallation was cancelled by user.";
          // Appended rather than assigned, so the pip output gathered before the cancel stays in
          // the details.
          theDetailsMsg += System.Environment.NewLine + "Uninstallation was cancelled by user.";
        }

        if (monitor.IsCanceled)
        {
          monitor.Task = "Uninstallation cancelled. Reporting result.";
        }
        else
        {
          monitor.Task = "Uninstallation completed. Reporting result.";
        }
        completedOrNull?.Invoke(new browser.PythonPackageChangeCompletedArgs(
          pythonEnvironment, overallSuccess, theSummaryMsg, theDetailsMsg));
        // Successfull is returned whenever no exception escapes, even if the uninstall failed or
        // was canceled; the real outcome travels only in the callback arguments.
        return JobResult.Successfull;
      }
      catch (Exception e) 
      {
        Log.Error(e);
        completedOrNull?.Invoke(new browser.PythonPackageChangeCompletedArgs(
          pythonEnvironment, false, "Internal error", e.Message));
        return JobResult.Failed;
      }
    }

    /// <summary>
    /// Uninstall
    /// </summary>
    /// <param name="monitor"></param>
    /// <param name="pythonEnvironment"></param>
    /// <param name="theSummaryMsg"></param>
    /// <param name="theDetailsMsg"></param>
    /// <returns></returns>
    private bool UninstallIt(IProgressMonitor monitor, IIPCEnvironment pythonEnvironment, out string theSummaryMsg, out string theDetailsMsg)
  {
    try
    {
      // Built-in environments never reach pip: the exception is caught by this method's own catch,
      // which returns false with the internal-error summary.
      if (pythonEnvironment.Type == PythonEnvironmentType.BuiltIn)
      {
        throw new ArgumentException("Not supported for built-in Python");
      }

      TestContext helper = new TestContext(monitor);
      // Declares three steps, one per pip command; 0.3 is the starting amount of work done before
      // the first command runs.
      monitor.BeginTask(/*steps*/3);
      monitor.SetWorkDone(0.3);

      helper.StepStart("Show package status before uninstall");
      {
        string args = "-m pip show calnera.Vision4d";
        // The show output is informational only; its start result and exit code do not affect
        // overallSuccess.
        RunPythonCommandWithProcessStart(monitor, pythonEnvironment, out string stdOut, out string stdErr, out int retValue, PythonStartCommand.GeneralCommand(args));
        helper.ReportStepDoneWithoutJudgingItsResult();
        helper.AppendStdOutStdErr(stdOut, stdErr, retValue, moreStepsToCome: true);
      }
      helper.StepStart("Uninstall package");
      bool overallSuccess=false;
      {
        string args = "-m pip uninstall --yes calnera.Vision4d";
        // Success needs all three: the command started, pip exited with 0, and stderr is empty or
        // whitespace. For example, exit code 0 plus a warning on stderr still counts as failure.
        if (RunPythonCommandWithProcessStart(monitor, pythonEnvironment, out string stdOut, out string stdErr, out int retValue, PythonStartCommand.GeneralCommand(args))
        && retValue == 0 && string.IsNullOrWhiteSpace(stdErr) )
        {
          overallSuccess = true;
          helper.ReportStepSuccess();
        }
        else
        {
          overallSuccess = false;
          helper.ReportStepFailure();
        }
        // The output is recorded for the details whether the uninstall succeeded or not.
        helper.AppendStdOutStdErr(stdOut, stdErr, retValue, moreStepsToCome: true);
      }
      helper.StepStart("Show package status after uninstall");
      {
        string args = "-m pip show calnera.Vision4d";
        RunPythonCommandWithProcessStart(monitor, pythonEnvironment, out string stdOut, out string stdErr, out int retValue, PythonStartCommand.GeneralCommand(args));
        helper.ReportStepDoneWithoutJudgingItsResult();
        helper.AppendStdOutStdErr(stdOut, stdErr, retValue, moreStepsToCome: true);
      }

      // The target description is added after all three steps, so it ends the details text.
      helper.ForDetails.AppendLine().Append("Target: ").Append(pythonEnvironment.ShortInfo);
      if(overallSuccess) 
      {
        theSummaryMsg = "Uninstalling the Python package succeeded.";
      }
      else
      {
        theSummaryMsg = "Uninstalling the Python package failed.";
      }
      theDetailsMsg = helper.ForDetails.ToString();
      return overallSuccess;
    }
    catch (Exception e)
    {
      // The exception goes only to the log; the caller gets a pointer to the log instead of the
      // exception message.
      Log.Warn("UninstallPythonPackage failed", e);
      theSummaryMsg = "UninstallPythonPackage had an internal error";
      theDetailsMsg = "See error.log for details.";
      return false;
    }
  }
  }
}
