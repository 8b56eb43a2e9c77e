/*
 * Background job that releases a temporary preview document through DocumentHandler; its
 * scheduling rule is built on a separate lock document, not on the document it releases.
 */
using static calnera.Browser;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;

namespace analysis.operations.ui.filter2d.preview;

internal class PreviewCleanUpJob : Job
{
	private Document m_document;
	public PreviewCleanUpJob(Document lockDocument, Document previewDocument)
	{
		m_document = previewDocument;
		Rule = new DocumentSchedulingRule(lockDocument);
		Name = "Cleanup Preview Cache";
	}

	public override JobResult run(IProgressMonitor monitor)
	{
		DocumentHandler.releaseTemporaryDocument(m_document);
		return JobResult.DONE;
	}
}
