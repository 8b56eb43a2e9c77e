/*
 * Forwards each non-null Task value to the BackgroundWorker as ReportProgress user state at 0
 * percent; a null value is stored but not reported.
 */
using System.ComponentModel;

namespace DrameVo.Installer
{
  class BackgroundProgressReporter : IProgressReporter
  {
    string lastTask;
    BackgroundWorker worker;

    public BackgroundProgressReporter(BackgroundWorker worker)
    {
      this.worker = worker;
      this.lastTask = string.Empty;
    }

    public string Task
    {
      get
      {
        return lastTask;
      }
      set
      {
        lastTask = value;

        if (lastTask != null)
          worker.ReportProgress(0, value);
      }
    }
  }
}
