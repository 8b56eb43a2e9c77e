/*
 * Loads the media handler registry inside a background job and forwards the loader's step counts
 * to the job's progress monitor.
 */
using calnera.browser.importexport;
using calnera.browser.jobs;
using calnera.ImageAbstraction;

namespace importhandler.preferences
{
	/// <summary>
	/// Initializes IMediaHandlerRegistry in a background job.
	/// </summary>
	class InitMediaHandlerRegistryJob : Job
	{
		public override JobResult run(IProgressMonitor monitor)
		{
			var progressInitialized = false;

			ImportExportCore.InitializeMediaHandlerRegistry(null, (totalSteps, stepsDone) =>
			{
				// The task is begun on the first callback, which supplies the total step count;
				// later callbacks only update steps done.
				if (!progressInitialized)
				{
					progressInitialized = true;
					monitor.BeginTask("Loading image format readers", totalSteps);
				}
				monitor.SetWorkDone(stepsDone); // cancel can't be used!
			});

			return JobResult.FinishedOK;
		}
	}
}
