/*
 * Flags marking which kinds of experiment are running; None means none.
 */
namespace Zenlelio.Micro
{
	[global::System.Flags]
	public enum ApoTomeExperimentInfo
	{
		None = 0,
		AnyExperimentRunning = 1,
		AnyLiveExperimentRunning = 2,
		AnySimpleExperimentRunning = 4
	}
}
