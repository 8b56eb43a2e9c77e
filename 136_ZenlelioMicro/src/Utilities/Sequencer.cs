using System;
using System.Linq;
using System.Threading;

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
