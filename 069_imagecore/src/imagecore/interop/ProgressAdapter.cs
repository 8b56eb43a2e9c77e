/*
 * Relays progress from native code to an IProgressProvider, reporting only changes and swallowing
 * any exception the provider throws, so progress reporting cannot interrupt the caller.
 */
namespace imagecore.interop
{
    class ProgressAdapter
    {
        IProgressProvider m_progressProvider;
        long m_totalSteps;
        long m_stepsDone;

        public ProgressAdapter(IProgressProvider progressProvider)
        {
            m_progressProvider = progressProvider;
        }

        internal void SetProgress(long totalSteps, long stepsDone)
        {
            try
            {
                // m_totalSteps tracks the total and m_stepsDone the last reported done count.
                // This controls when setTotalSteps and setStepDone fire.
                if (m_totalSteps != totalSteps)
                {
                    m_totalSteps = totalSteps;
                    m_progressProvider.setTotalSteps((int)totalSteps);
                }
                // One setStepDone call per change of stepsDone, however large the jump: going from
                // 3 to 7 reports a single step.
                if (m_stepsDone != stepsDone)
                {
                    m_stepsDone = stepsDone;
                    m_progressProvider.setStepDone();
                }
            }
            catch
            {

            }
        }

        internal bool IsCancellationRequested()
        {
            try
            {
                return m_progressProvider.isCancelled();
            }
            catch
            {
                // A failing provider is treated as not cancelled, so work continues.
                return false;
            }
        }
    }
}
