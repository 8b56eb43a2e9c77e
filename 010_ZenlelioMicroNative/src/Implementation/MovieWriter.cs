using System;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Native.Implementation.Interop;
using Zenlelio.Micro.Native.Interfaces;

namespace Zenlelio.Micro.Native.Implementation
{
    /// <inheritdoc />
    internal class MovieWriter : IMovieWriter
    {
        /// <summary>
        /// Handle to native IMovieWriter object.
        /// </summary>
        private readonly SafeHandleMovieWriter handle;

        /// <summary>
        /// Disposes of the object if true.
        /// </summary>
        private bool disposed;

        public MovieWriter(SafeHandleMovieWriter handle)
        {
            this.handle = handle;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        public MovieWriterInfo GetInfo()
        {
            ThrowIfDisposed();
            return NativeInterop.Instance.MovieWriterGetInfo(handle.DangerousGetHandle());
        }

        /// <inheritdoc />
        public void Initialize(MovieWriterInitOptions initOpts)
        {
            ThrowIfDisposed();
            NativeInterop.Instance.MovieWriterInitialize(handle.DangerousGetHandle(), initOpts);
        }

        /// <inheritdoc />
        public AddFrameReturnValue AddFrame(AddFrameInfo info)
        {
            ThrowIfDisposed();

            // The lambda captures info so the native callback can scale the frame with the
            // caller's resize mode.
            var internalInfo = new NativeInterop.MovieWriterAddFrameInfo()
            {
                Timestamp = info.Timestamp,
                ResizeMode = info.ResizeMode,
                BitmapSourceObject = info.BitmapSource,
                GetDataCallback = (additionalInfo) =>
                {
                    GetDataCallback(additionalInfo, info);
                }
            };

            AddFrameReturnValue rv = NativeInterop.Instance.MovieWriterAddFrame(handle.DangerousGetHandle(), internalInfo);

            // After we return here, callbacks shouldn't happen anymore, and we are allowed to
            // release the delegate.
            GC.KeepAlive(internalInfo.GetDataCallback);

            return rv;
        }

        /// <inheritdoc />
        public void Close()
        {
            ThrowIfDisposed();

            NativeInterop.Instance.MovieWriterClose(handle.DangerousGetHandle());
        }

        /// <summary>
        /// Disposes of this object and releases all references.
        /// </summary>
        /// <param name="disposing">True if calling this method for the first time.</param>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose does nothing; the handle is released only once.
            if (!disposed)
            {
                if (disposing)
                {
                    // Release the handle
                    handle?.Dispose();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Throws <see cref="ObjectDisposedException"/> if this object has already been
        /// disposed.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(MovieWriter));
            }
        }

        /// <summary>
        /// Callback handler for MovieWriterAddFrame.
        /// </summary>
        /// <param name="callbackInfo">Details about the frame.</param>
        /// <param name="info">Miscellaneous <see cref="AddFrameInfo"/> details.</param>
        private static void GetDataCallback(NativeInterop.MovieWriterGetDataCallbackInfo callbackInfo, AddFrameInfo info)
        {
            // Only BitmapSource frames are handled; any other object leaves the native buffer
            // untouched.
            if (callbackInfo.BitmapSourceObject is BitmapSource bmSource)
            {
                var scaleInfo = new GetDataWpfUtilities.ScaleSourceInfo()
                {
                    DestWidth = (int)callbackInfo.Width,
                    DestHeight = (int)callbackInfo.Height,
                    Source = bmSource,
                    PixelAspectDest = 1,
                    ResizeMode = info.ResizeMode
                };

                var scaledBitmapSource = GetDataWpfUtilities.GetBitmapSourceForMovieFrame(scaleInfo);

                // A null scaled bitmap, from an unknown resize mode, is skipped quietly; only a
                // failed copy throws.
                if (scaledBitmapSource != null && !GetDataWpfUtilities.CopyPixels(scaledBitmapSource, callbackInfo))
                {
                    throw new Exception("CopyPixels failed");
                }
            }

            // else, it's not a BitmapSource, so do nothing
        }
    }
}
