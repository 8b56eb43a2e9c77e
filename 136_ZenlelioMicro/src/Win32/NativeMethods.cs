using System;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The Win32 calls of the memory layer.
    /// </summary>
    internal static class NativeMethods
    {
        private const uint FsctlDisableLocalBuffering = 0x000902B8;

        /// <summary>Copies <paramref name="count"/> bytes from <paramref name="source"/> to <paramref name="destination"/>; the ranges must not overlap.</summary>
        internal static unsafe void memcpy(IntPtr destination, IntPtr source, long count)
        {
            Buffer.MemoryCopy((void*)source, (void*)destination, count, count);
        }

        /// <summary>Turns off the local caching of a file on a network drive, so that what other machines write becomes visible; false where the system cannot.</summary>
        internal static bool DisableLocalBuffering(IntPtr fileHandle)
        {
            try
            {
                return DeviceIoControl(fileHandle, FsctlDisableLocalBuffering, IntPtr.Zero, 0, IntPtr.Zero, 0, out uint _, IntPtr.Zero);
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeviceIoControl(IntPtr device, uint controlCode, IntPtr inBuffer, uint inBufferSize, IntPtr outBuffer, uint outBufferSize, out uint bytesReturned, IntPtr overlapped);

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
