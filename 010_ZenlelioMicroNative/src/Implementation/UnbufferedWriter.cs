using System;
using Zenlelio.Micro.Native.Implementation.Interop;
using Zenlelio.Micro.Native.Interfaces;

namespace Zenlelio.Micro.Native.Implementation
{
    /// <inheritdoc />
    internal class UnbufferedWriter : IUnbufferedWriter
    {
        /// <summary>
        /// Handle to native code of DLL.
        /// </summary>
        private readonly SafeHandleUrbWriter handle;

        /// <summary>
        /// Set to true when dispose has been called, or false if objec has not been disposed.
        /// </summary>
        private bool disposed;

        public UnbufferedWriter(UrbCreateOptions urbCreateOptions)
        {
            var internalOptions = new NativeInterop.UrbWriterCreationOptions
            {
                OverwriteExisting = urbCreateOptions.OverwriteExisting,
                ShareWrite = urbCreateOptions.ShareWrite,
                ShareRead = urbCreateOptions.ShareRead,
                IncreaseWriterThreadPriority = urbCreateOptions.IncreaseWriterThreadPriority,
                WriteOutSize = urbCreateOptions.WriteOutSize,
                RingBufferSize = urbCreateOptions.RingBufferSize,
                SectorSize = urbCreateOptions.SectorSize,
                Filename = urbCreateOptions.FileName
            };

            try
            {
                // The native writer is created and opened in one call; if it throws, no handle
                // exists to release.
                handle = new SafeHandleUrbWriter(NativeInterop.Instance.CreateAndInitializeUrbWriter(internalOptions));
            }
            catch (InteropException ex)
            {
                // Turns known native error codes into specific exceptions; if it returns, the
                // original exception is rethrown.
                UrbUtilities.ThrowAppropriateExceptionIfError(ex);

                // Should throw, must propagate it if no cleanup needed here.
                throw;
            }
        }

        /// <inheritdoc />
        public ulong FileSize
        {
            get
            {
                ThrowIfDisposed();

                try
                {
                    // Each read of FileSize or FileSizeOnDisk queries the native writer again.
                    var s = NativeInterop.Instance.UrbWriterGetFileSizes(handle.DangerousGetHandle());
                    return s.FileSize;
                }
                catch (InteropException ex)
                {
                    UrbUtilities.ThrowAppropriateExceptionIfError(ex);

                    // Should throw, must propagate it if no cleanup needed here.
                    throw;
                }
            }
        }

        /// <inheritdoc />
        public ulong FileSizeOnDisk
        {
            get
            {
                ThrowIfDisposed();

                try
                {
                    var s = NativeInterop.Instance.UrbWriterGetFileSizes(handle.DangerousGetHandle());
                    return s.FileSizeOnDisk;
                }
                catch (InteropException ex)
                {
                    UrbUtilities.ThrowAppropriateExceptionIfError(ex);

                    // Should throw, must propagate it if no cleanup needed here.
                    throw;
                }
            }
        }

        /// <inheritdoc />
        public bool TryAppendNoWait(ulong offset, IntPtr ptr, uint size)
        {
            ThrowIfDisposed();
            try
            {
                // Returns false instead of blocking when the write cannot be queued at once.
                return NativeInterop.Instance.UrbWriterTryAppendNoWait(handle.DangerousGetHandle(), offset, ptr, size);
            }
            catch (InteropException ex)
            {
                UrbUtilities.ThrowAppropriateExceptionIfError(ex);

                // Should throw, must propagate it if no cleanup needed here.
                throw;
            }
        }

        /// <inheritdoc />
        public void AppendSync(ulong offset, IntPtr ptr, uint size)
        {
            ThrowIfDisposed();
            try
            {
                NativeInterop.Instance.UrbWriterAppendSync(handle.DangerousGetHandle(), offset, ptr, size);
            }
            catch (InteropException ex)
            {
                UrbUtilities.ThrowAppropriateExceptionIfError(ex);

                // Should throw, must propagate it if no cleanup needed here.
                throw;
            }
        }

        /// <inheritdoc />
        public void OverwriteSync(ulong offset, IntPtr ptr, uint size)
        {
            ThrowIfDisposed();
            try
            {
                NativeInterop.Instance.UrbWriterOverwriteSync(handle.DangerousGetHandle(), offset, ptr, size);
            }
            catch (InteropException ex)
            {
                UrbUtilities.ThrowAppropriateExceptionIfError(ex);

                // Should throw, must propagate it if no cleanup needed here.
                throw;
            }
        }

        /// <inheritdoc />
        public void Flush(bool doOsFlush)
        {
            ThrowIfDisposed();
            try
            {
                // doOsFlush also asks the operating system to flush its file buffers.
                NativeInterop.Instance.UrbWriterFlush(handle.DangerousGetHandle(), doOsFlush);
            }
            catch (InteropException ex)
            {
                UrbUtilities.ThrowAppropriateExceptionIfError(ex);

                // Should throw, must propagate it if no cleanup needed here.
                throw;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes this instance. Releases resources.
        /// </summary>
        /// <param name="disposing">If true then all resources are released, otherwise false.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The handle is released only on an explicit Dispose; no finalizer is defined.
                if (disposing)
                {
                    // Release handle
                    handle?.Dispose();
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Throws <see cref="ObjectDisposedException"/> if this object has already been disposed.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(UnbufferedWriter));
            }
        }
    }
}
