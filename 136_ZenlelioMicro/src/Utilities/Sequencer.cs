using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Orders the work on a document: readers run together, a writer alone. Several sequencers
    /// are always taken in the order they were created, so two callers locking the same
    /// documents cannot deadlock.
    /// </summary>
    public sealed class Sequencer
    {
        private static long nextOrder;
        private readonly ReaderWriterLockSlim accessLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private readonly long order = Interlocked.Increment(ref nextOrder);

        /// <summary>The thread the work is handed to; null runs it on the calling thread.</summary>
        public Dispatcher Dispatcher { get; set; }

        /// <summary>True while any thread holds a read or write lock.</summary>
        public bool IsLocked
        {
            get
            {
                if (accessLock.IsReadLockHeld || accessLock.IsWriteLockHeld || accessLock.IsUpgradeableReadLockHeld)
                {
                    return true;
                }

                // Another thread holds a lock when the write lock cannot be taken at once.
                if (!accessLock.TryEnterWriteLock(0))
                {
                    return true;
                }

                accessLock.ExitWriteLock();
                return false;
            }
        }

        /// <summary>Runs the action under the lock, on the dispatcher's thread when there is a dispatcher and the caller is on another thread.</summary>
        public void PerformAction(Action action, bool readOnly)
        {
            Dispatcher dispatcher = Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() => PerformAction(new[] { this }, action, readOnly));
                return;
            }

            PerformAction(new[] { this }, action, readOnly);
        }

        /// <summary>Runs the action under the write lock on the calling thread.</summary>
        public void PerformActionWithoutDispatch(Action action)
        {
            PerformAction(new[] { this }, action, false);
        }

        /// <summary>Takes the lock; false when it is not free within the time.</summary>
        public bool TryLock(Access access, int millisecondsTimeout)
        {
            return access == Access.Read ? accessLock.TryEnterReadLock(millisecondsTimeout) : accessLock.TryEnterWriteLock(millisecondsTimeout);
        }

        public void Unlock(Access access)
        {
            if (access == Access.Read)
            {
                accessLock.ExitReadLock();
            }
            else
            {
                accessLock.ExitWriteLock();
            }
        }

        public static void PerformAction(Sequencer[] sequencers, Action action, bool readOnly)
        {
            Sequencer[] ordered = sequencers.Where(s => s != null).Distinct().OrderBy(s => s.order).ToArray();
            int taken = 0;
            try
            {
                for (; taken < ordered.Length; taken++)
                {
                    if (readOnly)
                    {
                        ordered[taken].accessLock.EnterReadLock();
                    }
                    else
                    {
                        ordered[taken].accessLock.EnterWriteLock();
                    }
                }

                action();
            }
            finally
            {
                while (taken > 0)
                {
                    taken--;
                    if (readOnly)
                    {
                        ordered[taken].accessLock.ExitReadLock();
                    }
                    else
                    {
                        ordered[taken].accessLock.ExitWriteLock();
                    }
                }
            }
        }
    }
}
