/*
 * Callback contract that receives error details as an ErrorInfo.
 */
namespace imagecore.interop
{
	public interface IErrorHandler
	{
		void HandleError(ErrorInfo errorInfo);
	}
}
