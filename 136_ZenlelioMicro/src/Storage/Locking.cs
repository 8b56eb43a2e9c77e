using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The kind of access a lock is taken for.
    /// </summary>
    public enum Access
    {
        Read,
        Write,
        ReadWrite,
        /// <summary>Adding new values: taken as a write lock.</summary>
        Insert,
    }

    /// <summary>
    /// An object that can be locked for reading or writing.
    /// </summary>
    public interface ILockable
    {
        void Lock(Access access);

        void Unlock(Access access);
    }

    /// <summary>
    /// Holds the reader/writer lock of an <see cref="ILockable"/>.
    /// </summary>
    public class LockableSupport : ILockable
    {
        private readonly ReaderWriterLockSlim accessLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public void Lock(Access access)
        {
            if (access == Access.Read)
            {
                accessLock.EnterReadLock();
            }
            else
            {
                accessLock.EnterWriteLock();
            }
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
    }

    public static class Lockable
    {
        public static void PerformAction(this ILockable lockable, Action action, Access access = Access.Write)
        {
            lockable.Lock(access);
            try
            {
                action();
            }
            finally
            {
                lockable.Unlock(access);
            }
        }

        public static T PerformAction<T>(this ILockable lockable, Func<T> function, Access access = Access.Write)
        {
            lockable.Lock(access);
            try
            {
                return function();
            }
            finally
            {
                lockable.Unlock(access);
            }
        }
    }

    /// <summary>
    /// Locks several objects together, each for its own access, and frees them in reverse order.
    /// </summary>
    public sealed class MultiLock : IDisposable
    {
        private readonly List<KeyValuePair<ILockable, Access>> taken = new List<KeyValuePair<ILockable, Access>>();

        public MultiLock(ILockable[] lockables, Access[] accesses)
        {
            try
            {
                for (int i = 0; i < lockables.Length; i++)
                {
                    if (lockables[i] == null)
                    {
                        continue;
                    }

                    Access access = accesses.Length == 1 ? accesses[0] : accesses[i];
                    lockables[i].Lock(access);
                    taken.Add(new KeyValuePair<ILockable, Access>(lockables[i], access));
                }
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public static void PerformAction(Action action, ILockable[] lockables, Access access)
        {
            using (new MultiLock(lockables, new[] { access }))
            {
                action();
            }
        }

        public void Dispose()
        {
            for (int i = taken.Count - 1; i >= 0; i--)
            {
                taken[i].Key.Unlock(taken[i].Value);
            }

            taken.Clear();
        }
    }

    /// <summary>
    /// A lock shared between processes.
    /// </summary>
    public interface IExclusiveLocking
    {
        /// <summary>Waits up to <paramref name="timeoutMSec"/> for the lock; true when it was taken.</summary>
        bool Acquire(int timeoutMSec);

        void Release();
    }

    /// <summary>
    /// Takes an <see cref="IExclusiveLocking"/> for a using block. With no locking object the
    /// block runs unlocked and <see cref="LockTaken"/> is true.
    /// </summary>
    public sealed class ExclusiveLock : IDisposable
    {
        private IExclusiveLocking locking;

        public ExclusiveLock(IExclusiveLocking locking, int timeoutMSec)
        {
            if (locking == null)
            {
                LockTaken = true;
                return;
            }

            LockTaken = locking.Acquire(timeoutMSec);
            if (LockTaken)
            {
                this.locking = locking;
            }
        }

        public bool LockTaken { get; }

        public void Dispose()
        {
            locking?.Release();
            locking = null;
        }
    }

    /// <summary>
    /// A named system mutex shared by all processes of this machine.
    /// </summary>
    public sealed class GlobalMutexLocking : IExclusiveLocking, IDisposable
    {
        private readonly Mutex mutex;

        public GlobalMutexLocking(string name)
        {
            mutex = new Mutex(false, "Global\\ZisRaw_" + name);
        }

        public bool Acquire(int timeoutMSec)
        {
            try
            {
                return mutex.WaitOne(timeoutMSec);
            }
            catch (AbandonedMutexException)
            {
                return true;
            }
        }

        public void Release() => mutex.ReleaseMutex();

        public void Dispose() => mutex.Dispose();
    }

    /// <summary>
    /// A lock between machines: a lock file next to the image, held open exclusively.
    /// </summary>
    public sealed class NetworkFileLocking : IExclusiveLocking, IDisposable
    {
        private readonly string lockFileName;
        private FileStream lockStream;

        public NetworkFileLocking(string fileName)
        {
            lockFileName = fileName + ".lck";
        }

        public bool Acquire(int timeoutMSec)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMSec);
            while (true)
            {
                try
                {
                    lockStream = new FileStream(lockFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose);
                    return true;
                }
                catch (IOException)
                {
                    if (DateTime.UtcNow >= end)
                    {
                        return false;
                    }

                    Thread.Sleep(20);
                }
            }
        }

        public void Release()
        {
            lockStream?.Dispose();
            lockStream = null;
        }

        public void Dispose() => Release();
    }

    /// <summary>
    /// An observable collection whose changes take its write lock, so readers that lock it
    /// see a stable list.
    /// </summary>
    public class SynchronizedObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>, ILockable
    {
        private readonly LockableSupport lockable = new LockableSupport();

        public void Lock(Access access) => lockable.Lock(access);

        public void Unlock(Access access) => lockable.Unlock(access);

        protected override void InsertItem(int index, T item) => this.PerformAction(() => base.InsertItem(index, item), Access.Write);

        protected override void RemoveItem(int index) => this.PerformAction(() => base.RemoveItem(index), Access.Write);

        protected override void SetItem(int index, T item) => this.PerformAction(() => base.SetItem(index, item), Access.Write);

        protected override void ClearItems() => this.PerformAction(() => base.ClearItems(), Access.Write);

        protected override void MoveItem(int oldIndex, int newIndex) => this.PerformAction(() => base.MoveItem(oldIndex, newIndex), Access.Write);
    }

    /// <summary>
    /// A source of values looked up by a path string.
    /// </summary>
    public interface IGetData
    {
        object GetData(string path);
    }
}
