using System.Collections.Generic;

namespace calnera.browser.jobs
{
    public abstract partial class Job
    {
        private List<JobDocumentLock> m_documentLocks;

        /// <summary>
        /// Takes a lock on a document the job works on, from now until the job has ended (or was
        /// discarded), so the document stays open for it; a reader lock unless writeAccess.
        /// </summary>
        protected void AcquireDocumentLock(Document document, bool writeAccess)
        {
            var documentLock = new JobDocumentLock(this, document) { ReaderOnly = !writeAccess };
            documentLock.Acquire();
            if (m_documentLocks == null)
            {
                m_documentLocks = new List<JobDocumentLock>();
                JobFinished += ReleaseDocumentLocks;
            }
            m_documentLocks.Add(documentLock);
        }

        private static void ReleaseDocumentLocks(Job job)
        {
            List<JobDocumentLock> locks = job.m_documentLocks;
            job.m_documentLocks = null;
            job.JobFinished -= ReleaseDocumentLocks;
            foreach (JobDocumentLock documentLock in locks ?? new List<JobDocumentLock>())
            {
                if (documentLock.IsAcquired)
                {
                    documentLock.Release();
                }
            }
        }
    }
}
