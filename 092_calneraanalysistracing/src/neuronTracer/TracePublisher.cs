/*
 * Gathers traced objects into an object storage inside one manual edit per frame. BeginFrame opens
 * the edit. Each Process call adds the ManualObject items of its list to a transaction, which is
 * created on the first call of the frame and begun again if it has become inactive. FinishFrame
 * commits through a new transaction from the same storage and then ends the edit. BeginFrame must
 * come first, since Process and FinishFrame use the storage it opens.
 */
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.tracing.neuronTracer
{
    public class TracePublisher : ITracePublisher
    {
        protected IManualObjectStorage LastManualStorage = null;
        protected ManualObjectStorageTransaction LastTransaction = null;
        protected bool ErrorOccured = false;

        #region ITracePublisher Members
        public void BeginFrame(ObjectStorage storage, int frame, IProgressMonitor monitor)
        {
            // Resetting LastTransaction makes the first Process of this frame open a fresh
            // transaction instead of reusing one from an earlier frame.
            LastManualStorage = storage.BeginManualEdit(true);
            LastTransaction = null;
        }

        public OperationResult Process(IList<StorageObject> objects, IList<StorageObject> filteredObjects,
                                       ObjectStorage objectStorage, IProgressMonitor monitor)
        {
            var result = OperationResult.Ok();
            // Only ManualObject items are added; other objects in the list are left out.
            ManualObject[] pnts = objects.OfType<ManualObject>().ToArray();

            if (LastTransaction == null)
                LastTransaction = LastManualStorage.BeginTransaction();
            else if (!LastTransaction.Active)
                LastTransaction.Begin();

            int i = 0;
            while (i < pnts.Length)
                LastTransaction.Add(pnts[i++]);

            return result;
        }

        public void FinishFrame(ObjectStorage storage, int frame, IProgressMonitor monitor)
        {
            var transaction = LastManualStorage.BeginTransaction();
            transaction.CommitWithParentTransaction(LastTransaction);
            LastManualStorage.EndManualEdit();
        }
    }
    #endregion
}
