/*
 * Event data reporting that an operation's storage was created or disposed; the disposed flag is
 * simply the negation of the created flag.
 */
using System;

namespace calnera.analysis.core
{
    public class StorageEventArgs : EventArgs
    {
        public StorageEventArgs(OperationAdapter operationAdapter, Storage storage, bool created)
        {
            OperationAdapter = operationAdapter;
            Storage = storage;
            StorageCreated = created;
        }

        public OperationAdapter OperationAdapter { get; }
        /// <summary>
        /// the new, destroyed or invalidated storage
        /// </summary>
        public Storage Storage { get; }
        public bool StorageCreated { get; }
        public bool StorageDisposed { get { return !StorageCreated; } }
        public bool IsPrimaryStorage
        {
            get
            {
                // Without an adapter no storage is primary, and an operation with no output ports
                // treats any storage as primary; otherwise the storage must be the same instance
                // as the primary output port's storage.
                if (OperationAdapter is null)
                {
                    return false;
                }
                if (OperationAdapter.Operation.OutputPorts.Count == 0)
                {
                    return true;
                }
                return this.OperationAdapter.Operation.GetPrimaryOutputPort().Storage == this.Storage;
            }
        }
    }
}
