using calnera.browser.jobs;
using calnera.browser;
using calnera.ImageAbstraction;

namespace projection
{
	/// <summary>
	/// Lets the job manager keep jobs that write to the same storage from running at the same time.
	/// Jobs on different storages, or a rule with no storage, never conflict.
	/// </summary>
	public class ProjectionStorageSchedulingRule : ISchedulingRule
	{
		private ProjectionStorage m_storage;

		public ProjectionStorageSchedulingRule(ProjectionStorage storage)
		{
			m_storage = storage;
		}

		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public virtual bool isConflicting(ISchedulingRule rule)
		{
			ProjectionStorage storage = m_storage;
			if (storage != null)
			{
				ProjectionStorageSchedulingRule otherRule = rule as ProjectionStorageSchedulingRule;
				if (otherRule != null)
				{
					// The comparison is by reference, so only the same storage instance counts as
					// a conflict.
					return (object)otherRule.m_storage == (object)storage;
				}
			}
			return false;
		}
	}

	public abstract class ProjectionStorageJob : Job
	{
		protected ProjectionStorage m_storage;

		protected ProjectionStorageJob(ProjectionStorage storage)
		{
			m_storage = storage;
			this.Rule = new ProjectionStorageSchedulingRule(storage);
		}
	}

	public abstract partial class ProjectionInfoJob : ProjectionStorageJob
	{
		protected ProjectionInfo m_info;

		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public override bool belongsTo(object family)
		{
			// Jobs are grouped by their storage, so cancelFamily(storage) reaches every projection
			// job that writes to it.
			return m_storage != null && family == (object)m_storage;
		}
	}

	/// <summary>
	/// Clear the target projection storage content.
	/// </summary>
	public class ClearProjectionStorageJob : ProjectionInfoJob
	{
		/// <summary>
		/// Schedule the cancel projection command as a background job. It will cancel any current
		/// other projection job for this storage and then initialize the storage with an empty image.
		/// </summary>
		public static void Run(ProjectionInfo info)
		{
			// Cancel the current projection job before starting an asynch initialization.
			calnera.Browser.JobManager.cancelFamily(info.TargetStorage);
			// Scheduled after cancelFamily, and its scheduling rule keeps it from running
			// alongside a projection that is still writing to the same storage.
			ClearProjectionStorageJob job = new ClearProjectionStorageJob(info);
			calnera.Browser.JobManager.schedule(job);
		}

		public override calnera.browser.jobs.JobResult run(IProgressMonitor progressMonitor)
		{
			m_info.TargetStorage.Clear();
			return calnera.browser.jobs.JobResult.COMPLETE;
		}

		protected ClearProjectionStorageJob(ProjectionInfo info)
			: base(info)
		{
			this.Name = "Cancel projection";
		}
	}

	/// <summary>
	/// Job to release a projection storage. This will just release the associated temporary document
	/// that keeps file handles open. We cannot just cancel the projection job, because jobs are executed
	/// asynchronously and scheduling rule cancelation is only checked in between jobs. We would probably
	/// cancel a later job to prepare a projection of another file, we would only cancel the pending job
	/// for this storage.
	///
	/// So scheduling this release job will first cancel any current projection computation and the waits for the
	/// release job.
	/// </summary>
	public class ReleaseProjectionStorageJob : ProjectionStorageJob
	{
		/// <summary>
		/// Schedule the projection cancelation as a background job.
		/// </summary>
		public static void Run(ProjectionStorage storage)
		{
			// Cancel the current projection job before starting an asynch initialization.
			calnera.Browser.JobManager.cancelFamily(storage);
			ReleaseProjectionStorageJob job = new ReleaseProjectionStorageJob(storage);
			calnera.Browser.JobManager.schedule(job);
		}

		public override calnera.browser.jobs.JobResult run(IProgressMonitor progressMonitor)
		{
			Document document = m_storage.Document;
			calnera.Browser.DocumentHandler.releaseTemporaryDocument(document);
			return calnera.browser.jobs.JobResult.COMPLETE;
		}

		protected ReleaseProjectionStorageJob(ProjectionStorage storage)
			: base(storage)
		{
		}
	}

	/// <summary>
	/// Job that performs the projection calculation asychronously on a background thread.
	/// </summary>
	public class ProjectionCalculatorJob : ProjectionInfoJob
	{
		public ProjectionCalculatorJob(ProjectionInfo info)
			: base(info)
		{
		}

		public override calnera.browser.jobs.JobResult run(IProgressMonitor progressMonitor)
		{
			// Each XY, XZ or YZ target plane shares one calculator for both its spatial-axis and
			// time variants.
			ProjectionCalculator projector = null;

			switch (m_info.ProjectionAxis)
			{
				case ProjectionAxis.XYoverZ:
				case ProjectionAxis.XYoverT:
				{
					// XY
					projector = new ProjectionCalculatorXYoverZorT();
					break;
				}
				case ProjectionAxis.XZoverY:
				case ProjectionAxis.XZoverT:
				{
					// XZ
					projector = new ProjectionCalculatorY();
					break;
				}
				case ProjectionAxis.YZoverX:
				case ProjectionAxis.YZoverT:
				{
					// YZ
					projector = new ProjectionCalculatorX();
					break;
				}
			}

			// An axis value outside the enum cases leaves no calculator.
			if (projector == null)
				return calnera.browser.jobs.JobResult.FAILED;

			projector.Info = m_info;
			// lock the document read only because we access this
			// from background jobs.
			AcquireDocumentLock(m_info.Document, false);

			JobResult ret = projector.Run(progressMonitor);

			return ret;
		}
	}
}
