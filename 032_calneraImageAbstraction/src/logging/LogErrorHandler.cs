using Microsoft.Extensions.Logging;

namespace calnera.ImageAbstraction
{
    /// <summary>
    /// Writes warnings and errors to a logger instead of asking a user; errors are answered with
    /// their DefaultSolution.
    /// </summary>
    public class LogErrorHandler : NullErrorHandler
    {
        private readonly ILogger m_logger;

        public LogErrorHandler(ILogger logger)
        {
            m_logger = logger;
        }

        public override void HandleWarning(string warning)
        {
            m_logger.Warn(warning);
        }

        public override ErrorSolution HandleError(ErrorDescription error)
        {
            m_logger.Error(error?.Message, error?.Exception);
            return base.HandleError(error);
        }
    }
}
