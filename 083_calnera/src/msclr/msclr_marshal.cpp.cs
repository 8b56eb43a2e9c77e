/*
 * NativeBuffer and UnmanagedStringMarshaler each hold one unmanaged allocation and release it from
 * Dispose or their finalizer. marshal_context keeps a list of objects and disposes every
 * IDisposable entry when it is disposed itself, which GlewIsSupported triggers through a using
 * block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr {
namespace interop {
internal class context_node_base
{
    public static bool _Needs_Context = true;

}

internal class NativeBuffer : context_node_base, IDisposable
{
    private unsafe sbyte* _ptr;

    /// <summary>
    /// The finalizer frees _ptr without checking anything. Dispose() frees it too and then
    /// suppresses finalization, so the finalizer does not run afterwards.
    /// </summary>
    ~NativeBuffer()
    {
        unsafe { NativeMethods.FreeBuffer(_ptr); } GC.KeepAlive(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // get rid of unmanaged
            unsafe { NativeMethods.FreeBuffer(_ptr); } GC.KeepAlive(this);
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
}

internal partial class UnmanagedStringMarshaler : context_node_base, IDisposable
{
    IntPtr _ip;

    /// <summary>
    /// Copies the string to UTF-16 memory from Marshal.StringToHGlobalUni and stores that address
    /// as a 64-bit value in the slot _to_object points to. _ip keeps the same address.
    /// </summary>
    public unsafe UnmanagedStringMarshaler(char** _to_object, String _from_object)
    {
        // Copy data from a managed String to unmanaged memory
        _ip = Marshal.StringToHGlobalUni(_from_object);
        *((Int64*)(_to_object)) = (Int64)_ip.ToPointer();

        GC.KeepAlive(this);
    }

    ~UnmanagedStringMarshaler()
    {
        FreeString();
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // get rid of unmanaged
            FreeString();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
}

internal partial class marshal_context : IDisposable
{
    internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

    public class CleanUpEntry
    {
    public CleanUpEntry()
    {
    }
    }


    /// <summary>
    /// Walks the entries in list order and skips any that are not IDisposable. The list is not
    /// emptied.
    /// </summary>
    private void _Dispose()
    {
        foreach (object _clean_up_node in _clean_up_list)
        {
            IDisposable _idisposable = _clean_up_node as IDisposable;
            if (_idisposable != null)
            {
                _idisposable.Dispose();
            }
        }
    }

    /// <summary>
    /// Only the disposing path walks the list, so a finalizer run leaves the entries untouched.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // get rid of manage objects
            {
                _Dispose();
            }
        }
    }

    ~marshal_context()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

} // namespace interop
} // namespace msclr
