/*
 * Carries what an IErrorHandler needs to report one error and offer choices: message, optional
 * details or exception, help references, a don't-show-again option, the offered solutions and a
 * default one. The constructors fill only message, details, exception and solutions; every other
 * property is left for object initializers.
 */
using System;
using Microsoft.Extensions.Logging;

namespace calnera.ImageAbstraction
{
    public class ErrorDescription
    {
        public ErrorDescription()
        {
            Message = string.Empty;
            Details = null;
            // Keeps Solutions non-null in the parameterless case; the params constructors get an
            // empty array when the caller passes no solutions.
            Solutions = new ErrorSolution[0];
        }

        public ErrorDescription(string message, params ErrorSolution[] solutions)
        {
            Message = message;
            Details = null;
            Solutions = solutions;
        }

        public ErrorDescription(string message, string details, params ErrorSolution[] solutions)
        {
            Message = message;
            Details = details;
            Solutions = solutions;
        }

        public ErrorDescription(string message, Exception ex, params ErrorSolution[] solutions)
        {
            Message = message;
            // Details is the stack trace, so it stays null for a null exception.
            Details = ex?.StackTrace;
            Exception = ex;
            Solutions = solutions;
        }

        public string MainInstruction { get; set; }

        public string Message { get; set; }

        public string Details { get; set; }

        public Exception? Exception { get; set; }

        public string HelpModule { get; set; }

        public int HelpId { get; set; }

        public bool DontShowAgain { get; set; }

        public bool DontShowAgainChecked { get; set; }

        public ErrorSolution[] Solutions { get; set; }

        public ErrorSolution? DefaultSolution { get; set; }

        public ErrorDescriptionType ErrorType { get; set; }

        public EventId? EventId { get; set; }
    }
}
