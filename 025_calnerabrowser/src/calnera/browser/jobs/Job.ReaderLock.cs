namespace calnera.browser.jobs
{
    public abstract partial class Job
    {
        /// <summary>
        /// A reader lock on a document the job works on (the previews of the machine-learning palette).
        /// </summary>
        protected void AcquireDocumentLock(Document document)
        {
            AcquireDocumentLock(document, false);
        }
    }
}
