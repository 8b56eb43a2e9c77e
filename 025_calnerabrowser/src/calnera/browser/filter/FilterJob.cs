using calnera.browser.jobs;
using calnera.ImageAbstraction;

namespace calnera.browser.filter
{
    /// <summary>
    /// Runs a filter on a document. With <see cref="CreateRevision"/> the pixels it writes go
    /// into a new revision of the document's image stack, so the change can be undone.
    /// </summary>
    public abstract class FilterJob : DocumentJob
    {
        protected Filter m_filter;

        protected FilterJob(Filter filter, Document document)
            : base(document)
        {
            m_filter = filter;
            Name = "Filter";
            CreateRevision = true;
        }

        /// <summary>Whether the job starts a new revision of the image stack before it writes.</summary>
        public bool CreateRevision { get; set; }

        public override JobResult run(IProgressMonitor monitor)
        {
            if (CreateRevision)
            {
                ImageStackPtr imageStack = Document.TryGetImageStack();
                if (imageStack.NotNull)
                    imageStack.CreateNewRevision();
            }
            runFilter(monitor);
            return monitor.IsCanceled ? JobResult.Canceled : JobResult.OK;
        }

        /// <summary>Runs the filter on the regions it was given, reporting progress to the monitor.</summary>
        protected virtual void runFilter(IProgressMonitor monitor)
        {
            m_filter.run(monitor);
        }
    }
}
