using System;
using System.Runtime.InteropServices;
using System.Text;

namespace calnera.MediaHandler
{
    /// <summary>
    /// Zero-terminated UTF-8 strings of the native media handler, to and from managed strings.
    /// </summary>
    internal static class Utf8Strings
    {
        public static string PtrToStringUTF8(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            int length = 0;
            while (Marshal.ReadByte(ptr, length) != 0)
            {
                length++;
            }
            byte[] bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>The string of size bytes at ptr.</summary>
        public static string PtrToStringUTF8(IntPtr ptr, int size)
        {
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            byte[] bytes = new byte[size];
            Marshal.Copy(ptr, bytes, 0, size);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>Allocated with AllocCoTaskMem: free it with Marshal.FreeCoTaskMem.</summary>
        public static IntPtr StringToCoTaskMemUTF8(string text)
        {
            if (text == null)
            {
                return IntPtr.Zero;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            IntPtr ptr = Marshal.AllocCoTaskMem(bytes.Length + 1);
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            Marshal.WriteByte(ptr, bytes.Length, 0);
            return ptr;
        }
    }
}
