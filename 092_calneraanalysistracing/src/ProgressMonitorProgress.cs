/*
 * Adapts `IProgress<double>` reports to an `IProgressMonitor` by turning each reported value,
 * scaled by a fixed fraction, into the increment since the last report.
 */
using System;

using calnera.ImageAbstraction;

namespace calnera.analysis.tracing
{
  internal class ProgressMonitorProgress : IProgress<double>
  {
    public ProgressMonitorProgress(IProgressMonitor monitor, double progressFaction)
    {
      Monitor = monitor;
      ProgressFaction = progressFaction;
      CurrentProgress = 0;
    }

    public IProgressMonitor Monitor { get; }
    public double CurrentProgress { get; private set; }
    public double ProgressFaction { get; }

    /// <summary>
    /// For example, with fraction 0.5, reports 0.2 then 0.6 call `Worked` with 0.1, then 0.2. A
    /// smaller value yields a negative increment. Locking `Monitor` serializes reports sharing that
    /// monitor.
    /// </summary>
    public void Report(double value)
    {
      lock (Monitor)
      {
        var currentProgress = value * ProgressFaction;
        var progressDifference = currentProgress - CurrentProgress;
        CurrentProgress = currentProgress;
        Monitor.Worked(progressDifference);
      }
    }
  }
}
