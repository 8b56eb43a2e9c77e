using System;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Holds the data pointers of several memory owners for a using block and releases them, in
    /// reverse order, at its end.
    /// </summary>
    public unsafe class DataLock : IDisposable
    {
        private readonly List<ISupportsUnsafeAccess> owners = new List<ISupportsUnsafeAccess>();
        private readonly List<IntPtr> pointers = new List<IntPtr>();
        private int acquired;

        public DataLock(params ISupportsUnsafeAccess[] owners)
        {
            try
            {
                foreach (var owner in owners ?? Array.Empty<ISupportsUnsafeAccess>())
                {
                    Add(owner);
                }
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>Acquires the data pointer of one more owner; it is released with the others on dispose.</summary>
        public IntPtr Add(ISupportsUnsafeAccess owner)
        {
            byte* ptr = null;
            owner?.AcquirePointer(ref ptr);
            owners.Add(owner);
            pointers.Add((IntPtr)ptr);
            acquired++;
            return (IntPtr)ptr;
        }

        /// <summary>The data pointer of the owner at <paramref name="index"/>.</summary>
        public IntPtr this[int index] => pointers[index];

        public void Dispose()
        {
            while (acquired > 0)
            {
                acquired--;
                owners[acquired]?.ReleasePointer();
            }
        }
    }
}
