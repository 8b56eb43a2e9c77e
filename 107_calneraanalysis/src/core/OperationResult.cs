/*
 * Carries the outcome of an operation as an immutable record: a severity plus an optional message,
 * exception, event id and command. Static factories build one result per severity. IsOk treats OK,
 * Warning and Info all as success, while IsError and IsCanceled each test a single severity. The +
 * operator folds two results into one by keeping whichever has the higher severity in the enum's
 * order.
 */
using System;
using Microsoft.Extensions.Logging;

namespace calnera.analysis.core
{

  public record OperationResult
  {
    public OperationResult(OperationResultSeverity severity, string message)
    {
      this.Severity = severity;
      this.Message = message;
    }

    public OperationResult(OperationResultSeverity severity, string message, EventId eventId) : this(severity, message)
    {
      this.EventId = eventId;
    }

    /// <summary>
    /// Sets its fields directly instead of chaining, so EventId stays null unless the four-argument
    /// overload below adds it.
    /// </summary>
    public OperationResult(OperationResultSeverity severity, string message, Exception exception)
    {
      this.Severity = severity;
      this.Message = message;
      this.Exception = exception;
    }

    public OperationResult(OperationResultSeverity severity, string message, Exception exception, EventId eventId) : this(severity, message, exception)
    {
      this.EventId = eventId;
    }

    public static OperationResult Ok()
    {
      // EventId is a struct, so the second null can only bind to the Exception overload; the
      // result has no message, exception or event id.
      return new OperationResult(OperationResultSeverity.OK, null, null);
    }

    public static OperationResult Ok(IAnalysisCommand command)
    {
      // The same empty OK result, with the command attached through the init-only Command setter.
      return new OperationResult(OperationResultSeverity.OK, null, null) { Command = command };
    }

    public static OperationResult Canceled()
    {
      return new OperationResult(OperationResultSeverity.Canceled, null, null);
    }

    public static OperationResult Warning(string message)
    {
      return new OperationResult(OperationResultSeverity.Warning, message, null);
    }

    public static OperationResult Warning(string message, Exception exception)
    {
      return new OperationResult(OperationResultSeverity.Warning, message, exception);
    }

    public static OperationResult Error(string message)
    {
      return new OperationResult(OperationResultSeverity.Error, message, null);
    }

    public static OperationResult Error(string message, EventId eventId)
    {
      // eventId is a non-nullable EventId here, so this picks the EventId constructor and leaves
      // Exception null.
      return new OperationResult(OperationResultSeverity.Error, message, eventId);
    }

    public static OperationResult Error(string message, Exception exception)
    {
      return new OperationResult(OperationResultSeverity.Error, message, exception);
    }

    public static OperationResult Error(string message, Exception exception, EventId eventId)
    {
      return new OperationResult(OperationResultSeverity.Error, message, exception, eventId);
    }

    public bool IsOk
    {
      get
      {
        // Warning and Info count as success, so HasWarning and IsOk can both be true at once;
        // Error and Canceled yield false.
        return this.Severity == OperationResultSeverity.OK ||
               this.Severity == OperationResultSeverity.Warning ||
               this.Severity == OperationResultSeverity.Info;
      }
    }

    public bool HasWarning => this.Severity == OperationResultSeverity.Warning;

    public bool IsError => this.Severity == OperationResultSeverity.Error;

    public bool IsCanceled => this.Severity == OperationResultSeverity.Canceled;

    public string Message { get; init; }

    public OperationResultSeverity Severity { get; init; }

    public Exception Exception { get; init; }

    public IAnalysisCommand Command { get; init; }

    /// <summary>
    /// Nullable, so results built without an event id report none instead of a default EventId.
    /// </summary>
    public EventId? EventId { get; init; }

    /// <summary>
    /// Keeps the operand with the higher severity by enum order, and on equal severity the left one
    /// wins. For example, Ok() + Warning("x") returns the warning when Warning orders above OK.
    /// Either operand being null throws, because Severity is read from both.
    /// </summary>
    public static OperationResult operator +(OperationResult left, OperationResult right)
    {
      if(left.Severity < right.Severity)
        return right;
      return left;
    }
  }
}
