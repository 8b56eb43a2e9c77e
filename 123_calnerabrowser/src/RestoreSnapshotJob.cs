/*
 * Restores a document to a chosen restore point as a job with three equal progress steps: close
 * the document in viewers, restore, and reopen. The same DocumentViewerHelper does both the close
 * and the reopen, because it holds the viewer list. The finally block reattaches viewers even when
 * Restore throws. Exceptions are caught and appended to ErrorMessage, whose preset text tells
 * whether the failure came before or after the restore.
 */
using System;
using calnera.browser.jobs;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    internal class RestoreSnapshotJob : DocumentJob
    {
        private string m_errorMessage;
        private ulong m_snapshotId;

        public RestoreSnapshotJob(Document document, ulong snapshotId)
            : base(document)
        {
            m_snapshotId = snapshotId;
            // Applies to failures before Restore returns; replaced once it does.
            this.ErrorMessage = "An error occurred, while restoring a restore point. It is recommended to close and re-open the stack without saving it.";
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            // Stays Ignore unless every step finishes without an exception.
            JobResult jobResult = JobResult.Ignore;
            try
            {
                // Three units in total, one for each sub-monitor created below.
                monitor.BeginTask(string.Empty, 3.0);
                DocumentViewerHelper documentViewerHelper = new DocumentViewerHelper();
                IProgressMonitor monitor2 = new SubProgressMonitor(monitor, 1.0, SubProgressMonitorStyles.None);
                if (!documentViewerHelper.CloseInViewers(base.Document, monitor2))
                {
                    // A viewer refused to give up the document, so nothing is restored or
                    // reopened.
                    return JobResult.Cancel;
                }
                try
                {
                    IProgressMonitor progressMonitor = new SubProgressMonitor(monitor, 1.0, SubProgressMonitorStyles.None);
                    progressMonitor.BeginTask("Restoring restore point", 1.0);
                    // The cast keeps the bits, so an id above long.MaxValue, such as 2^63, becomes
                    // long.MinValue; SnapshotItem stores ids as long.
                    base.Document.RestorePointManager.Restore((long)m_snapshotId);
                    this.ErrorMessage = "Restore point successfully restored, but another component caused an error afterwards.";
                    progressMonitor.Worked();
                    progressMonitor.Done();
                }
                finally
                {
                    IProgressMonitor monitor3 = new SubProgressMonitor(monitor, 1.0, SubProgressMonitorStyles.None);
                    // Runs whether or not Restore threw, so viewers get the document back in both
                    // cases.
                    documentViewerHelper.OpenInViewers(base.Document, monitor3);
                }
                monitor.Done();
                jobResult = JobResult.Succeed;
            }
            catch (Exception ex)
            {
                // The exception text is added to whichever preset message is current, and the
                // result stays Ignore.
                this.ErrorMessage = this.ErrorMessage + ex.ToString();
            }
            GC.KeepAlive(this);
            return jobResult;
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
