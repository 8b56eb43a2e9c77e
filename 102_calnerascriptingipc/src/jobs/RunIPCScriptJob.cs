using System;
using calnera.ImageAbstraction;
using calnera.browser.jobs;
using calnera.scripting.ipc.start;
using calnera.scripting.ipc.start.callvision4d;
using Microsoft.Extensions.Logging;

namespace calnera.scripting.ipc.jobs
{
  /// <summary>
  /// Job for running Python from calnera Pro
  /// </summary>
  public class RunIPCScriptJob : Job
  {
    private readonly IScriptingCallerManager scriptingTypeCallResolver;
    private readonly IPCStartInfo startThis;
    private readonly string deleteThisFile;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="scriptingTypeCallResolver"></param>
    /// <param name="startThis"></param>
    /// <param name="deleteThisFile">optional parameter to specify a file that is to be deleted after this job completes. Used for runing tempory files</param>
    public RunIPCScriptJob(IScriptingCallerManager scriptingTypeCallResolver, IPCStartInfo startThis, string deleteThisFile = null)
    {
      // Both collaborators are required up front so run never meets a null resolver or start info.
      this.scriptingTypeCallResolver = scriptingTypeCallResolver ?? throw new ArgumentNullException(nameof(scriptingTypeCallResolver));
      this.startThis = startThis ?? throw new ArgumentNullException(nameof(startThis));
      Name = "Python Script";
      this.deleteThisFile = deleteThisFile;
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
        // The wrapper is disposed before the finally block runs, so the monitor is unhooked from
        // browser exit before the temp file is deleted.
        using (ProgressMonitorStopOnBrowserExit monitorStopsOnBrowserExit = new ProgressMonitorStopOnBrowserExit(monitor))
        {
          IPCScriptStarter.Run(scriptingTypeCallResolver, startThis, monitorStopsOnBrowserExit);
        }
      }
      catch (Exception e)
      {
        Log.Warn("Failed to run script.", e);
        // no rethrow
        return JobResult.Failed;
      }
      finally
      {
        // The file is deleted whether the script succeeded, failed or threw; a null or empty path
        // means there is nothing to delete.
        if (!string.IsNullOrEmpty(this.deleteThisFile))
        {
          try
          {
            System.IO.File.Delete(this.deleteThisFile);
          }
          catch (Exception e)
          {
             // A delete failure is only logged, so it can never change the job result.
             Log.Warn("Failed to delete temp scripting file "+ this.deleteThisFile, e);
            // no rethrow
          }
        }
      }

      // Return semantic:
      // - Cancel is returned when the script was terminated due to our termination attempts.
      // - Successful is returned both if script completes normal or itself triggers cancel (ask again quit semantic).
      if (monitor.IsCanceled)
      {
        // Reached only when no exception occurred; a thrown exception returns Failed above even if
        // the monitor was also cancelled.
        return JobResult.Canceled;
      }
      return JobResult.Successfull;
    }

    private static readonly ILogger Log = LogManager.GetLogger(typeof(RunIPCScriptJob));
  }
}
