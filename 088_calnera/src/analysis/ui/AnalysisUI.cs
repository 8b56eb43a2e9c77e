/*
 * Gives process-wide access to a single analysis UI registry, created lazily on the first read.
 * Creation runs under a lock with a second null check, so concurrent first readers build one
 * instance. The field is assigned only after Initialize has registered the built-in entries and
 * the extensions.
 */
using calnera.browser.runtime;

namespace calnera.analysis.ui
{
    public static class AnalysisUI
    {
        public static AnalysisUIRegistry AnalysisUIRegistry
        {
            get
            {
                if (m_analysisUIRegistry != null)
                {
                    return m_analysisUIRegistry;
                }

                lock (m_syncRoot)
                {
                    if (m_analysisUIRegistry == null)
                    {
                        AnalysisUIRegistryImpl analysisUIRegistry = new AnalysisUIRegistryImpl();
                        analysisUIRegistry.Initialize();

                        m_analysisUIRegistry = analysisUIRegistry;
                    }
                }

                return m_analysisUIRegistry;
            }
        }

        static AnalysisUIRegistry m_analysisUIRegistry = null;
        static object m_syncRoot = new object();
    }
}
