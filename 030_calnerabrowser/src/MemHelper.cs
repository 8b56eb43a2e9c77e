using System;
using System.Runtime.InteropServices;

namespace calnera.browser
{
    /// <summary>Unmanaged buffers for the thumbnail pixels (COM task memory).</summary>
    internal static unsafe class MemHelper
    {
        public static void* CoTaskMemAlloc(ulong size)
        {
            return (void*)Marshal.AllocCoTaskMem(checked((int)size));
        }

        public static void CoTaskMemFree(void* ptr)
        {
            Marshal.FreeCoTaskMem((IntPtr)ptr);
        }
    }
}
