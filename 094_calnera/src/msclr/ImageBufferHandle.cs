/*
 * ImageBufferHandle holds an ImageBuffer and disposes it when Dispose is called, if the buffer is
 * not null. There is no finalizer, so the buffer is released only by an explicit Dispose.
 * _detail_class holds two static strings: one set from a nested readonly field and one set to
 * null.
 */
using System;
using calnera.ImageAbstraction;

namespace msclr;

internal struct _detail_class
{
    public static string _safe_true = dummy_struct.dummy_string;
    public static string _safe_false = null;

    public struct dummy_struct
    {
        public static readonly string dummy_string = "";
    }
}

internal class ImageBufferHandle : IDisposable
{
    ImageBuffer m_handle;

    public ImageBufferHandle(ImageBuffer _ptr)
    {
        m_handle = _ptr;
    }

    void ReleaseHandle()
    {
        if (m_handle is not null)
        {
            ((IDisposable)m_handle).Dispose();
        }
    }

    bool valid()
    {
        return m_handle is not null;
    }

    protected virtual void Dispose(bool disposing)
    {
        // Releases the buffer only on the explicit Dispose path.
        if (disposing)
        {
            ReleaseHandle();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
