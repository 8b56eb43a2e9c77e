using System;

namespace calnera.processing.itk
{
    /// <summary>
    /// Interface for a class implementing [IDisposable] that holds handles to unmanaged data.
    /// Necessary to temporarily de-allocate the memory.
    /// </summary>
    internal interface IUnmanagedSettings 
    {
        /// <summary>
        /// Call an unmanaged function while pinning memory.
        /// Use this as a framework boundary, and avoid passing it to the called funtion.
        /// Instead use the [func] reference for the unmanaged function pinning.
        /// </summary>
        /// <param name="func">Call this funcation.</param>
        /// <returns>What was returned by [func].</returns>
        int Run(Func<nint, int> func);
    }
}
