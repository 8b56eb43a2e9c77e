using System;

namespace d
{
    /// <summary>
    /// An exception that occurred during the loading of a C++/CLI module.
    /// </summary>
    /// <seealso cref="System.Exception" />
    [Serializable]
    public class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleLoadExceptionHandlerException"/> class.
        /// </summary>
        /// <param name="errorMessage">A message that describes the error.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="exceptionHandlerException">The exception that occurred while inside the catch handler.</param>
        public ModuleLoadExceptionHandlerException(string errorMessage, Exception innerException, Exception exceptionHandlerException)
            : base(errorMessage + exceptionHandlerException?.Message, innerException)
        {
            // Combines the two failures: the message is the caller's text with the handler
            // exception's message appended, or the caller's text alone when it is null. The
            // primary failure stays as InnerException, so the handler failure is kept here.
            this.exceptionHandlerException = exceptionHandlerException;
        }

        /// <summary>
        /// The exception that occurred while inside the catch handler.
        /// </summary>
        public Exception exceptionHandlerException { get; }
    }
}
