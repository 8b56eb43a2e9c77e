/*
 * Owns one native handle and releases it at most once, through Dispose or through the finalizer.
 * Equality and hashing follow the handle, not the wrapper instance.
 */
using System;

namespace calnera.ipl
{
    public abstract class NativeObject : IDisposable
    {
        /// <summary>
        /// Leaves NativePtr at zero so that a derived constructor can create its native object
        /// first and then assign the handle through the protected setter.
        /// </summary>
        internal NativeObject()
        {
        }
        internal NativeObject(IntPtr nativePtr)
        {
            if (nativePtr == IntPtr.Zero)
            {
                throw new ArgumentNullException(nameof(nativePtr));
            }

            NativePtr = nativePtr;
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~NativeObject()
        {
            this.DisposeCore(false);
        }

        public IntPtr NativePtr { get; protected set; }

        public bool IsDisposed { get; private set; }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.DisposeCore(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="NativeObject" />.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // A zero handle is skipped, so a wrapper that never got a handle, or was already
            // released, calls nothing native.
            if (this.NativePtr != IntPtr.Zero)
            {
                Interop.iplRelease(this.NativePtr);
                this.NativePtr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The IsDisposed flag makes a second Dispose, or a finalizer run after Dispose, do
        /// nothing.
        /// </summary>
        private void DisposeCore(bool disposing)
        {
            if (!this.IsDisposed)
            {
                this.Dispose(disposing);
                this.IsDisposed = true;
            }
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            NativeObject o = obj as NativeObject;
            // Two distinct wrappers around the same handle compare equal.
            return o != null && NativePtr == o.NativePtr;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Hashes the handle so that hash-based collections agree with Equals.
            return this.NativePtr.GetHashCode();
        }

        public static bool operator ==(NativeObject rhs, NativeObject lhs)
        {
            // Reference equality also covers both sides being null. Past that point, a single null
            // side gives false, and otherwise the handles are compared.
            if (Object.ReferenceEquals(rhs, lhs))
            {
                return true;
            }

            if (((object)lhs == null) || ((object)rhs == null))
            {
                return false;
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(NativeObject rhs, NativeObject lhs)
        {
            return !(rhs == lhs);
        }
    }
}
