/*
 * Wraps a full reset of an analysis pipeline as a background document job. The stored runner and
 * both flags are passed unchanged to DoResetAll, and the job reports OK once that call returns.
 */
using calnera.analysis.ui;
using calnera.browser.jobs;
using calnera.ImageAbstraction;

namespace calnera.analysisui.jobs
{
    class AsyncPipelineResetJob : DocumentJob
    {
        private AsyncPipelineRunner m_pipelineRunner;
        private bool m_revertChanges;
        private bool m_saveChanges;

        public AsyncPipelineResetJob(AsyncPipelineRunner pipelineRunner, browser.Document document, bool revertChanges, bool saveChanges)
            : base(document)
        {
            m_pipelineRunner = pipelineRunner;
            m_revertChanges = revertChanges;
            m_saveChanges = saveChanges;
            Name = Resources.Messages.ResetAnalysisPipeline;
            Rule = new DocumentSchedulingRule(document);
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            // The result is OK even when the monitor was canceled during the reset, because the
            // monitor's state is never checked.
            m_pipelineRunner.DoResetAll(m_revertChanges, m_saveChanges, monitor);

            return JobResult.OK;
        }
    }
}
