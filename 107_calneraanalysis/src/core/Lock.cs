/*
 * Takes a lock on an ILockable when constructed and releases it on Dispose; Failed reports whether
 * taking the lock failed.
 */
using System;

namespace calnera.analysis.core
{
    public class Lock : IDisposable
    {
        private readonly ILockable m_lockable;
        private readonly bool m_failed;

        public Lock(ILockable lockable)
        {
            m_lockable = lockable;
            m_failed = !m_lockable.Lock();
        }

        public void Dispose()
        {
            m_lockable.Unlock();
        }

        public bool Failed => m_failed;
    }
}
