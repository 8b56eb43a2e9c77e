/*
 * Adapts an AnalysisJob to the browser's Job scheduler. run records StartTime and runs the
 * analysis job with the given monitor. It then maps Successful to JobOk, Canceled to JobCanceled
 * and any other result to JobError.
 */
using System;

using calnera.analysis;
using calnera.analysis.core;
using calnera.browser.jobs;
using calnera.ImageAbstraction;

namespace calnera.analysisui.jobs
{
	internal class AnalysisJobWrapper : Job
	{
		public AnalysisJob AnalysisJob { get; }

		public DateTime StartTime { get; private set; }

		public AnalysisJobWrapper(AnalysisJob analysisJob)
		{
			AnalysisJob = analysisJob;
			Name = analysisJob.Name;
		}

		public override JobResult run(IProgressMonitor monitor)
		{
			StartTime = DateTime.Now;
			var result = AnalysisJob.Run(monitor);
			switch (result)
			{
				case AnalysisJobResult.Successful:
					return JobResult.JobOk;
				case AnalysisJobResult.Canceled:
					return JobResult.JobCanceled;
				default:
					return JobResult.JobError;
			}
		}
	}
}
