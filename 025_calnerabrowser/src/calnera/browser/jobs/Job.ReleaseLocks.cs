namespace calnera.browser.jobs
{
    public abstract partial class Job
    {
        /// <summary>Releases the document locks the job took, before it has ended.</summary>
        public void ReleaseDocumentLocks()
        {
            ReleaseDocumentLocks(this);
        }
    }
}
