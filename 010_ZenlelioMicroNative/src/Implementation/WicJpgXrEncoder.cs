/*
 * Creates one native JPEG XR compressor per instance, keeps it in a safe handle, and encodes
 * caller-supplied pixel buffers through it. Results go to the actionCompleted callback.
 */
using System;
using Zenlelio.Micro.Native.Implementation.Interop;
using Zenlelio.Micro.Native.Interfaces;

namespace Zenlelio.Micro.Native.Implementation
{
    /// <inheritdoc />
    internal class WicJpgXrEncoder : IWicJpgXrEncoder
    {
        /// <summary>
        /// Handle to native code of DLL.
        /// </summary>
        private readonly SafeHandleZstdCompressor handle;

        public WicJpgXrEncoder()
        {
            var p = NativeInterop.Instance.CreateWicJpgXrCompressor();
            // The native pointer is kept in a safe handle for as long as this object lives.
            handle = new(p);
        }

        /// <inheritdoc />
        public void Encode(PixelType pixelType, IntPtr data, int width, int height,
            int stride, bool lossless, float quality, Action<IntPtr, int> actionCompleted)
        {
            try
            {
                // The actionCompleted callback is handed to the native call along with the buffer,
                // its size, stride and quality settings.
                NativeInterop.Instance.WicJpgXrCompressorEncode(handle.DangerousGetHandle(),
                    pixelType, data, width, height, stride, lossless, quality, actionCompleted);
            }
            catch (InteropException ex) when (ex.NativeErrorCode == 1)
            {
                // Only native error code 1 becomes an ArgumentException; any other
                // InteropException is passed on unchanged.
                throw new ArgumentException($"Invalid arguments were specified in call to '{nameof(NativeInterop.WicJpgXrCompressorEncode)}'.", ex);
            }
        }
    }
}
