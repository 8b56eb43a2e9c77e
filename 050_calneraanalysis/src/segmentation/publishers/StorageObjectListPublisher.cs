using System.Collections.Generic;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore;

namespace calnera.analysis.segmentation.publishers
{
    /// <summary>
    /// Gathers published objects in memory; the list is never cleared here and grows across frames
    /// and calls.
    /// </summary>
    public class StorageObjectListPublisher : ObjectPublisher
    {
        /// <summary>
        ///     List with published objects
        /// </summary>
        public List<StorageObject> Objects { get; } = new List<StorageObject>();

        /// <summary>
        ///     Store the visited objects
        /// </summary>
        /// <param name="objects">Collection of objects to process</param>
        /// <param name="filteredObjects">Collection of objects to process that have been filtered</param>
        /// <param name="objectStorage">ObjectStorage</param>
        /// <param name="monitor">Progress monitor</param>
        /// <returns>Result</returns>
        public override OperationResult Process(IList<StorageObject> objects,
            IList<StorageObject> filteredObjects, ObjectStorage objectStorage, IProgressMonitor monitor)
        {
            // Null is accepted and ignored; filtered objects are not kept.
            if (objects != null)
            {
                Objects.AddRange(objects);
            }

            return OperationResult.Ok();
        }
    }
}
