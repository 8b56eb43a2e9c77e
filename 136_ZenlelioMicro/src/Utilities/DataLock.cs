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
        private readonly ISupportsUnsafeAccess[] owners;
        private readonly IntPtr[] pointers;
        private int acquired;

        public DataLock(params ISupportsUnsafeAccess[] owners)
        {
            this.owners = owners ?? Array.Empty<ISupportsUnsafeAccess>();
            pointers = new IntPtr[this.owners.Length];
            try
            {
                for (; acquired < this.owners.Length; acquired++)
                {
                    byte* ptr = null;
                    this.owners[acquired]?.AcquirePointer(ref ptr);
                    pointers[acquired] = (IntPtr)ptr;
                }
            }
            catch
            {
                Dispose();
                throw;
            }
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
