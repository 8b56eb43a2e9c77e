/*
 * Owns one block of unmanaged memory and frees it with the Marshal call that matches its
 * AllocMethod, either on Dispose or from the finalizer. The implicit conversion lets the object be
 * passed wherever an IntPtr is expected.
 */
using log4net;
using System;
using System.Runtime.InteropServices;

internal sealed class UnmanagedPointer : IDisposable
{
    private IntPtr m_ptr;
    private AllocMethod m_meth;

    internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
    {
        m_meth = method;
        m_ptr = ptr;
    }

    ~UnmanagedPointer()
    {
        this.Dispose(false);
    }

    void Dispose(bool disposing)
    {
        if (m_ptr != IntPtr.Zero)
        {
            if (m_meth == AllocMethod.HGlobal)
            {
                Marshal.FreeHGlobal(m_ptr);
            }
            else if (m_meth == AllocMethod.CoTaskMem)
            {
                Marshal.FreeCoTaskMem(m_ptr);
            }
            // Zeroing the pointer makes a later Dispose or finalizer run a no-op.
            m_ptr = IntPtr.Zero;
        }
        if (disposing)
        {
            GC.SuppressFinalize(this);
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// After disposal this yields IntPtr.Zero.
    /// </summary>
    public static implicit operator IntPtr(UnmanagedPointer ptr)
    {
        return ptr.m_ptr;
    }
}
