using System.Threading;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Provides the cancellation state of a long-running operation.
	/// </summary>
	public interface ICancelMonitor
	{
		bool IsCanceled { get; }
		/// <summary>
		/// Sub-monitors receive this token from their parent.
		/// </summary>
		CancellationToken Token { get; }
	}
}
