/*
 * Base for objects that hold children; the protected constructor means only subclasses such as
 * GroupObject and SegmentObject get instantiated.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace calnera.objectstore
{
    public class ParentObject : StorageObject
    {
        protected ParentObject() { }
        public override byte NumericTypeId => (byte)ObjectTypes.Parent;

        public virtual ICollection<StorageObject> Children { get; set; }
    }
}
