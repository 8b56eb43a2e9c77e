using System;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Block copies of raw memory; the source always comes first. Overlapping ranges are copied
    /// as if through a temporary buffer.
    /// </summary>
    public static unsafe class CopyPrimitives
    {
        public static void Copy(void* source, void* destination, long byteCount)
        {
            if (byteCount > 0)
            {
                Buffer.MemoryCopy(source, destination, byteCount, byteCount);
            }
        }

        public static void Copy(IntPtr source, IntPtr destination, long byteCount)
        {
            Copy((void*)source, (void*)destination, byteCount);
        }

        /// <summary>Copies <paramref name="byteCount"/> bytes into a byte array from an index on.</summary>
        public static void Copy(IntPtr source, byte[] destination, int destinationIndex, int byteCount)
        {
            Marshal.Copy(source, destination, destinationIndex, byteCount);
        }
    }
}
