/*
 * Carries the IDs of objects whose styles changed. The shared Reset instance has null IDs and is
 * raised when all styles may have changed.
 */
using System;

namespace calnera.objectstore.styles
{
    public class ObjectStyleEventArgs : EventArgs
    {
        public ObjectStyleEventArgs(long[] objectIds)
        {
            ObjectIds = objectIds;
        }

        public long[] ObjectIds { get; }

        public static readonly ObjectStyleEventArgs Reset = new ObjectStyleEventArgs(null);
    }
}
