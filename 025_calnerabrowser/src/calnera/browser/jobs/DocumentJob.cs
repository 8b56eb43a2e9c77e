namespace calnera.browser.jobs
{
    /// <summary>
    /// A job on a document. A job that changes the document (the default) runs under the
    /// document's scheduling rule, after other such jobs on the same document.
    /// </summary>
    public abstract class DocumentJob : Job
    {
        protected DocumentJob(Document document)
            : this(document, true)
        {
        }

        /// <param name="changesDocument">False for a job that only reads the document: it gets no
        /// rule and runs beside other jobs.</param>
        protected DocumentJob(Document document, bool changesDocument)
        {
            Document = document;
            ChangesDocument = changesDocument;
            if (changesDocument)
            {
                Rule = new DocumentSchedulingRule(document);
            }
        }

        public Document Document { get; }

        /// <summary>True for a job that changes its document.</summary>
        public bool ChangesDocument { get; }

        private JobDocumentLock m_lock;

        /// <summary>The job holds a lock on its document while it runs; a reading job a reader lock.</summary>
        internal override void BeforeRun()
        {
            if (Document != null)
            {
                var documentLock = new JobDocumentLock(this, Document) { ReaderOnly = !ChangesDocument };
                documentLock.Acquire();
                m_lock = documentLock;
            }
        }

        internal override void AfterRun()
        {
            JobDocumentLock documentLock = m_lock;
            m_lock = null;
            if (documentLock != null && documentLock.IsAcquired)
            {
                documentLock.Release();
            }
        }
    }
}
