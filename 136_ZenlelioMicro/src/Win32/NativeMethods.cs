using System;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The Win32 calls of the memory layer.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>Releases the threads waiting on a manual-reset event and leaves it reset.</summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool PulseEvent(IntPtr eventHandle);

        /// <summary>Fills <paramref name="count"/> bytes at <paramref name="destination"/> with the low byte of <paramref name="value"/>.</summary>
        internal static unsafe IntPtr memset(IntPtr destination, int value, int count)
        {
            new Span<byte>((void*)destination, count).Fill((byte)value);
            return destination;
        }
    }
}
