using Microsoft.Extensions.Logging;

namespace imagecore.interop.errorhandler
{
	/// <summary>
	/// Takes the default solution of each image core error and logs it.
	/// </summary>
	public class DefaultErrorHandler : IErrorHandler
	{
		private readonly ILogger m_logger;

		public DefaultErrorHandler(ILogger logger)
		{
			m_logger = logger;
		}

		public void HandleError(ErrorInfo errorInfo)
		{
			errorInfo.SetDefaultSolution();
			errorInfo.LogError(m_logger);
		}
	}

	/// <summary>
	/// Turns an IErrorHandler into the callback the image core calls.
	/// </summary>
	internal static class NativeErrorHandling
	{
		public static NativeMethods.aic_error_handler_t AsNative(IErrorHandler errorHandler)
		{
			return (code, possibleSolutions, details) =>
			{
				var info = new ErrorInfo(code, possibleSolutions, details);
				errorHandler.HandleError(info);
				return info.Solution;
			};
		}
	}
}
