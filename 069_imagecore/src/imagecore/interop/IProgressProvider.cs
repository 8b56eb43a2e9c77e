/*
 * Progress contract: task name, total steps, step completion and cancellation polling.
 */
namespace imagecore.interop
{
	public interface IProgressProvider
	{
		bool isCancelled();

		void setTotalSteps(int steps);

		int getTotalSteps();

		void setStepDone();

		void setTaskName(string taskName);
	}
}
