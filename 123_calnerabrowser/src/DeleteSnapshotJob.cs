/*
 * Deletes restore points by id through the document's RestorePointManager, one at a time,
 * advancing the monitor one unit per id. A failed delete is logged and counted without stopping
 * the loop, and cancellation is checked before each id.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.browser
{
	internal class DeleteSnapshotJob : calnera.browser.jobs.DocumentJob
	{
		private string m_errorMessage;

		private IEnumerable<long> m_snapshotIds;

		public DeleteSnapshotJob(Document document, IEnumerable<long> snapshotIds)
			: base(document)
		{
			m_snapshotIds = snapshotIds;
		}

		public override calnera.browser.jobs.JobResult run(calnera.ImageAbstraction.IProgressMonitor monitor)
		{
			// The count sizes the progress task and the error message; for example, 3 ids with 1
			// failure gives "1/3 restore points could not be deleted due to errors."
			int num = m_snapshotIds.Count();
			int failedCount = 0;
			monitor.BeginTask((num == 1) ? "Removing restore point" : ("Removing " + num + " restore points"), num);
			using (IEnumerator<long> enumerator = m_snapshotIds.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					long current = enumerator.Current;
					if (monitor.IsCanceled)
					{
						break;
					}
					try
					{
						base.Document.RestorePointManager.Delete(current);
					}
					catch (Exception ex)
					{
						Log4NetCompatibility.Error(LogManager.GetLogger(GetType()), "Error while deleting restore point with id " + current, ex);
						failedCount++;
					}
					monitor.Worked();
				}
			}
			monitor.Done();
			if (failedCount > 0)
			{
				ErrorMessage = string.Format("{0}/{1} restore points could not be deleted due to errors.", failedCount, num);
				GC.KeepAlive(this);
				return calnera.browser.jobs.JobResult.Failed;
			}
			// Failures outrank cancellation, so a canceled run that had errors still reports
			// Failed.
			if (monitor.IsCanceled)
			{
				GC.KeepAlive(this);
				return calnera.browser.jobs.JobResult.Canceled;
			}
			return calnera.browser.jobs.JobResult.Success;
		}

		public string ErrorMessage
		{
			get
			{
				return m_errorMessage;
			}
			set
			{
				m_errorMessage = value;
			}
		}
	}
}
