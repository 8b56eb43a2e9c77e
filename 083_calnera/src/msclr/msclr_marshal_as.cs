using System;
using System.Runtime.InteropServices;

namespace msclr {
namespace interop {
internal partial class UnmanagedStringMarshaler
{
    /// <summary>Writes the address of an unmanaged ANSI (8-bit) copy of the string into the caller's slot.</summary>
    public unsafe UnmanagedStringMarshaler(sbyte** _to_object, String _from_object)
    {
        _ip = Marshal.StringToHGlobalAnsi(_from_object);
        *_to_object = (sbyte*)_ip.ToPointer();

        GC.KeepAlive(this);
    }

    private void FreeString()
    {
        if (_ip != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(_ip);
            _ip = IntPtr.Zero;
        }
    }
}

internal partial class marshal_context
{
    /// <summary>
    /// An unmanaged ANSI copy of the string, valid until the context is disposed (the context
    /// keeps it in its clean-up list).
    /// </summary>
    public unsafe sbyte* marshal_as(String _from_object)
    {
        sbyte* _to_object = null;
        _clean_up_list.AddLast(new UnmanagedStringMarshaler(&_to_object, _from_object));
        return _to_object;
    }
}

} // namespace interop
} // namespace msclr
