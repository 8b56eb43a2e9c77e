/*
 * Maps a cancel monitor to a Canceled result when it is canceled and to Ok otherwise.
 */
using calnera.ImageAbstraction;
using calnera.analysis.core;

namespace calnera.analysis.utils
{
  public static class MonitorUtils
  {
    public static OperationResult Result(this ICancelMonitor monitor)
    {
      if (monitor.IsCanceled)
      {
        return OperationResult.Canceled();
      }
      else
      {
        return OperationResult.Ok();
      }
    }
  }
}
