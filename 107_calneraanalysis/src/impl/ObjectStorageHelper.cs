using calnera.analysis.intern;
using calnera.ImageAbstraction;
using calnera.objectstore;
using System;

namespace calnera.analysis.impl
{
    /// <summary>
    /// Provides static methods to work with <see cref="IObjectStoreFactory"/>.
    /// </summary>
	public static class ObjectStorageHelper
    {
        /// <summary>
        /// Runs the provided action in parallel over certain <paramref name="objects"/>. 
        /// </summary>
        /// <param name="monitor">The progress monitor to use.</param>
        /// <param name="objectStore">The storage used.</param>
        /// <param name="count">The number of the specified objects.</param>
        /// <param name="selection">Specifies which objects to select.</param>
        /// <param name="action">The action to be performed on the object.</param>
        /// <param name="task">The user-readable name of the operation.</param>
        /// <param name="maxDegreeOfParallelism">The maximum degree of parallelism.</param>
        public static void PerformActionOnObjects(IProgressMonitor monitor, IObjectStoreFactory objectStore, int count, Selection selection, Action<StorageObject> action, string task, int maxDegreeOfParallelism)
        {
            // All of the work is delegated to the internal helper; this public entry point only
            // exposes it.
            ObjectStorageImpl.PerformActionHelper.Run(monitor, objectStore, count, selection, action, task, maxDegreeOfParallelism);
        }
    }
}
