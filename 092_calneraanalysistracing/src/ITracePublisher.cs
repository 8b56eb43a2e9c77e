using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore;
using System.Collections.Generic;

namespace calnera.analysis.tracing
{
    /// <summary>
    /// Each procedure should be announced with <see cref="BeginFrame"/> <see cref="Process"/> and <see cref="FinishFrame"/>.
    /// </summary>
    public interface ITracePublisher
    {
        public void BeginFrame(ObjectStorage storage, int frame, IProgressMonitor monitor);

        /// <summary>
        /// May be called more than once for each frame; each call adds objects to the frame's open
        /// transaction.
        /// </summary>
        public OperationResult Process(IList<StorageObject> objects, IList<StorageObject> filteredObjects, ObjectStorage objectStorage, IProgressMonitor monitor);

        public void FinishFrame(ObjectStorage storage, int frame, IProgressMonitor monitor);

    }
}
