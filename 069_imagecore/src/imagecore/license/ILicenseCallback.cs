/*
 * License callbacks, where OnRetry receives a status and message and returns a bool.
 */
namespace imagecore.license
{
	public interface ILicenseCallback
	{
		bool OnRetry(int status, string message);

		void OnSuccess();

		void OnFail();
	}
}
