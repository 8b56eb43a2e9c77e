namespace calnera.browser.jobs
{
    /// <summary>
    /// The lock a job holds on a document while it works on it, so the document stays open.
    /// </summary>
    public class JobDocumentLock : DocumentLock
    {
        public JobDocumentLock(Job job, Document document)
            : base(document)
        {
            Job = job;
            Label = job?.Name;
        }

        public Job Job { get; }
    }
}
