/*
 * Holds one object id waiting to be moved, plus its type and loaded object once those have been
 * looked up.
 */
using calnera.objectstore.math;

namespace calnera.objectstore.commands.convert
{
    internal class MoveObjectTask
    {
        public MoveObjectTask(long id)
        {
            Id = id;
            TypeId = 0;
            StorageObject = null;
        }

        public readonly long Id;
        public int TypeId;
        public StorageObject StorageObject;

        /// <summary>
        /// A type id of 0 marks a task whose type has not been looked up yet.
        /// </summary>
        public bool IsUnchecked => TypeId == 0;
    }
}
