/*
 * Forwards general utility calls to NativeInterop.Instance and holds no state. SafeMemCpy adds two
 * things: it skips the native call when the size is zero, and it turns certain native error codes
 * into AccessViolationException.
 */
using System;
using Zenlelio.Micro.Native.Implementation.Interop;
using Zenlelio.Micro.Native.Interfaces;
using static Zenlelio.Micro.Native.Implementation.Interop.NativeInterop;

namespace Zenlelio.Micro.Native.Implementation
{
    /// <inheritdoc/>
    internal class MiscUtilities : IMiscUtilities
    {
        /// <inheritdoc/>
        public byte[] GenKeyForEve()
        {
            return Instance.GenerateKeyForEve();
        }

        /// <inheritdoc/>
        public void SafeMemCpy(IntPtr source, IntPtr destination, IntPtr size)
        {
            // A zero size returns at once, so no native call is made.
            if ((nint)size == 0)
            {
                return;
            }

            try
            {
                Instance.SafeMemCpy(source, destination, size);
            }
            catch (InteropException ex)
            {
                string? error = null;
                // Native codes 550, 551 and 552 each get a message and are rethrown as
                // AccessViolationException, with the original exception kept as the inner one.
                switch (ex.NativeErrorCode)
                {
                    case 550:
                        error = "Access violation while writing to destination occurred.";
                        break;
                    case 551:
                        error = "Access violation while reading from source occurred.";
                        break;
                    case 552:
                        error = "Access violation with unspecified cause occurred.";
                        break;
                }

                if (error != null)
                {
                    throw new AccessViolationException(error, ex);
                }
                // Any other code rethrows the original InteropException unchanged and keeps its
                // stack trace.
                throw;
            }
        }

        /// <inheritdoc/>
        public bool ProbeMemory(IntPtr address, IntPtr size, bool probeForReadAndWrite)
        {
            return Instance.ProbeMemory(address, size, probeForReadAndWrite);
        }

        /// <inheritdoc/>
        public bool DoInitialize(string? filenames, bool terminateApplication)
        {
            return Instance.Initialize(filenames, terminateApplication);
        }

        /// <inheritdoc/>
        public void Cleanup(string? filenames)
        {
            Instance.Cleanup(filenames);
        }
    }
}
