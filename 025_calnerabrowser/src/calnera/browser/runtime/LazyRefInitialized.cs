using calnera.ImageAbstraction;

namespace calnera.browser.runtime
{
    /// <summary>
    /// Base of registries that fill themselves from the extensions on first use: every public
    /// member calls <see cref="checkInit"/>, which runs <see cref="doInitialize"/> once.
    /// </summary>
    public abstract class LazyRefInitialized
    {
        private readonly object m_initLock = new object();
        private bool m_initialized;
        private bool m_initializing;

        protected void checkInit()
        {
            if (m_initialized)
                return;
            lock (m_initLock)
            {
                // A call from inside doInitialize (same thread) returns at once instead of
                // initialising again.
                if (m_initialized || m_initializing)
                    return;
                m_initializing = true;
                try
                {
                    doInitialize(new NullProgressMonitor());
                    m_initialized = true;
                }
                finally
                {
                    m_initializing = false;
                }
            }
        }

        protected abstract void doInitialize(IProgressMonitor monitor);
    }
}
