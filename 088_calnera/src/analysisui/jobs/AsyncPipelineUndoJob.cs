/*
 * Undoes a given number of analysis pipeline operations as a background document job by passing
 * the count and monitor to the runner's UndoWork. The result then comes from the monitor: Cancel
 * if it was canceled, otherwise OK.
 */
using calnera.analysis.ui;
using calnera.browser.jobs;
using calnera.ImageAbstraction;

namespace calnera.analysisui.jobs
{
    class AsyncPipelineUndoJob : DocumentJob
    {
        private AsyncPipelineRunner m_pipelineRunner;
        private int m_numUndos;
        public AsyncPipelineUndoJob(AsyncPipelineRunner pipelineRunner, browser.Document document, int numUndos)
            : base(document)
        {
            m_pipelineRunner = pipelineRunner;
            m_numUndos = numUndos;
            // The plural name is used only for counts above one, so one, zero or negative counts
            // get the singular name.
            if (numUndos > 1)
                Name = Resources.Messages.UndoAnalysisOperations;
            else
                Name = Resources.Messages.UndoAnalysisOperation;
            Rule = new DocumentSchedulingRule(document);
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            m_pipelineRunner.UndoWork(m_numUndos, monitor);

            if (monitor.IsCanceled)
                return JobResult.Cancel;
            return JobResult.OK;
        }
    }
}
