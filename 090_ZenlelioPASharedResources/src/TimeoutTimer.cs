/*
 * Wraps a Stopwatch in a named timer that throws a preconfigured exception once the elapsed time
 * passes the limit, plus a factory that builds a new timer on each call. Callers start the timer,
 * poll ThrowIfTimeoutReached or IsTimeoutReached while work goes on, and reset it to stop it and
 * clear the elapsed time. Start is ignored while running and reset is ignored while stopped, and
 * each real state change is logged.
 */
using System;
using System.Diagnostics;
using NLog;

namespace Zenlelio.PA.Shared.Resources
{
  public interface ITimeoutTimer
  {
    void StartTimer();
    void ResetTimer();
    bool IsRunning();
    bool IsTimeoutReached();
    void ThrowIfTimeoutReached();
  }

  public interface ITimeoutTimerFactory
  {
    ITimeoutTimer CreateTimer(string name, TimeSpan timeout, Exception exception);
  }

  public class TimeoutTimer : ITimeoutTimer
  {
    private readonly string name;
    private readonly TimeSpan timeout;
    private readonly Exception exception;
    private Stopwatch stopwatch = new Stopwatch();

    public TimeoutTimer(string name, TimeSpan timeout, Exception exception)
    {
      this.name = name;
      this.timeout = timeout;
      this.exception = exception;
    }

    public void StartTimer()
    {
      if (!IsRunning())
      {
        Log.Info("TimeoutTimer '" + name + "' was started.");
        stopwatch.Start();
      }
    }

    public void ResetTimer()
    {
      if (IsRunning())
      {
        Log.Info($"TimeoutTimer '{name}' was reset after '{stopwatch.Elapsed}'.");
        stopwatch.Reset();
      }
    }

    public bool IsRunning()
    {
      return stopwatch.IsRunning;
    }

    public bool IsTimeoutReached()
    {
      // Strictly greater: with a five second timeout, exactly five seconds elapsed is not yet a
      // timeout; after a reset the elapsed time is zero.
      return stopwatch.Elapsed > timeout;
    }

    public void ThrowIfTimeoutReached()
    {
      if (IsTimeoutReached())
      {
        Log.Info($"TimeoutTimer '{name}' reached the timeout '{timeout}' after '{stopwatch.Elapsed}'. Throwing configured exception.");
        // The same exception instance is thrown on every call that finds the timeout reached.
        throw exception;
      }
    }

    private static readonly ILogger Log = LogManager.GetLogger("TimeoutTimer");
  }

  public class TimeoutTimerFactory: ITimeoutTimerFactory
  {
    public ITimeoutTimer CreateTimer(string name, TimeSpan timeout, Exception exception)
    {
      return new TimeoutTimer(name, timeout, exception);
    }
  }
}
