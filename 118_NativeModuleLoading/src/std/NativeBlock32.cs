/*
 * Declares a 32-byte opaque native block with a static Assign helper that works on pointers.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std;

[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock32
{
    private long m_storage;

    public static unsafe void Assign(NativeBlock32* destination, NativeBlock32* source)
    {
        // A null destination makes Assign do nothing; the source pointer is passed on without any
        // check.
        if (destination != null)
        {
            Module1.dc(destination, source);
        }
    }
}
