/*
 * Runs a given number of analysis pipeline steps as a background document job by passing the step
 * count and this job's monitor to the runner's DoWork. The result then comes from the monitor:
 * Cancel if it was canceled during the work, otherwise OK.
 */
using calnera.analysis.ui;
using calnera.browser.jobs;
using calnera.ImageAbstraction;

namespace calnera.analysisui.jobs
{
    class AsyncPipelineRunnerJob : DocumentJob
    {
        private int m_numSteps;
        private AsyncPipelineRunner m_pipelineRunner;
        public AsyncPipelineRunnerJob(AsyncPipelineRunner pipelineRunner, browser.Document document, int numSteps)
            : base(document)
        {
            Name = Resources.Messages.AnalysisPipeline;
            Rule = new DocumentSchedulingRule(document);
            m_pipelineRunner = pipelineRunner;
            m_numSteps = numSteps;
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            m_pipelineRunner.DoWork(m_numSteps, monitor);

            if (monitor.IsCanceled)
                return JobResult.Cancel;
            return JobResult.OK;
        }
    }
}
