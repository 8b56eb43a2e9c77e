namespace calnera.ImageAbstraction
{
    /// <summary>
    /// Ask error handler clients to report an error to the use and prompt for a user solution.
    /// </summary>
    public interface IErrorHandler
    {
        /// <summary>
        /// Report a warning.
        /// </summary>
        /// <param name="warning">
        /// The warning message.
        /// </param>
        public void HandleWarning(string warning);

        /// <summary>
        /// Handle an error ...
        /// </summary>
        /// <param name="error">
        /// Detailed error.
        /// </param>
        /// <returns>
        /// The solution chosen by the user.
        /// </returns>
        public ErrorSolution HandleError(ErrorDescription error);
    }

    /// <summary>
    /// Reports nothing to a user. Errors are answered with the error's DefaultSolution, which may
    /// be null.
    /// </summary>
    public class NullErrorHandler : IErrorHandler
    {
        public virtual void HandleWarning(string warning)
        {
        }

        public virtual ErrorSolution? HandleError(ErrorDescription error)
        {
            // A null error also yields null.
            return error?.DefaultSolution;
        }
    }
}
