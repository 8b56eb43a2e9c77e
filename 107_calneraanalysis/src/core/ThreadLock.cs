/*
 * A non-blocking, reentrant writer lock that raises LockChanged when it goes from free to held and
 * back.
 */
using System;
using System.Threading;

namespace calnera.analysis.core
{
    class ThreadLock : ILockable
    {
        private readonly ReaderWriterLock m_lock;
        private int m_lockCount;

        public ThreadLock()
        {
            m_lock = new ReaderWriterLock();
            m_lockCount = 0;
        }

        public bool Lock()
        {
            bool success;
            bool changed;
            lock (this)
            {
                try
                {
                    // The zero timeout makes the attempt fail at once with ApplicationException
                    // while another thread holds the lock; the owning thread can take it again,
                    // which raises the count.
                    m_lock.AcquireWriterLock(0);
                    ++m_lockCount;
                    changed = m_lockCount == 1;
                    success = true;
                }
                catch (ApplicationException)
                {
                    changed = false;
                    success = false;
                }
            }

            // Raised outside the monitor and only on the first acquisition, so nested Lock calls
            // stay silent.
            if (changed) LockChanged?.Invoke(this, EventArgs.Empty);

            return success;
        }

        public void Unlock()
        {
            var changed = false;
            lock (this)
            {
                // Unlock from a thread that doesn't hold the writer lock is ignored; the event
                // fires only when the count returns to zero.
                if (m_lock.IsWriterLockHeld)
                {
                    m_lock.ReleaseWriterLock();
                    --m_lockCount;
                    changed = m_lockCount == 0;
                }
            }

            if (changed) LockChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLocked => m_lock.IsWriterLockHeld;

        public event EventHandler? LockChanged;
    }
}
