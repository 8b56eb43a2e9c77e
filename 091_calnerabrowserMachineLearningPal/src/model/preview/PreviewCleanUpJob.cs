/*
 * Releases a temporary preview document in a background job. The document lock taken in the
 * constructor is released in run before the document is passed to
 * DocumentHandler.releaseTemporaryDocument. Its ClassifierPreviewSchedulingRule makes it wait for
 * running preview jobs, and belongsTo returning false keeps it out of every job family.
 */
using static calnera.Browser;
using calnera.ImageAbstraction;
using calnera.browser.jobs;

namespace calnera.browser.MachineLearningPalette.model.preview
{
    class PreviewCleanUpJob : Job
    {
        private Document m_previewDocument;
        private object m_previewJobFamily;

        public PreviewCleanUpJob(Document previewDocument, object PreviewJobFamily)
        {
            m_previewJobFamily = PreviewJobFamily;
            m_previewDocument = previewDocument;
            Rule = new ClassifierPreviewSchedulingRule();
            Name = "Cleanup Preview Cache";
            AcquireDocumentLock(previewDocument);
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            ReleaseDocumentLocks();
            DocumentHandler.releaseTemporaryDocument(m_previewDocument);

            return JobResult.OK;
        }

        public override bool belongsTo(object family)
        {
            return false;
        }
    }
}
