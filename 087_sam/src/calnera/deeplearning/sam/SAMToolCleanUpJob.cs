/*
 * Disposes a SAM predictor as a job under the shared SAM scheduling rule, so it conflicts with
 * setup and encoding jobs; a null predictor just finishes.
 */
using calnera.browser.jobs;
using calnera.ImageAbstraction;

namespace calnera.deeplearning.sam
{
    public class SAMToolCleanUpJob : Job
    {
        private ISamPredictor m_samPredictor;
        public SAMToolCleanUpJob (ISamPredictor samPredictor)
        {
            Rule = new SAMJobSchedulingRule();
            Name = "Cleanup SAM Tool";
            m_samPredictor = samPredictor;
        }

        public override JobResult run(IProgressMonitor monitor)
        {

            if (m_samPredictor != null)
                m_samPredictor.Dispose();

            return JobResult.Finished;
        }
    }
}
