/*
 * Treats two edit objects as equal when their ObjectId values match, whatever the instance, so a
 * set built with it holds one entry per object id.
 */
using System.Collections.Generic;

namespace calnera.objectstore.edit.intern
{
    internal class ObjectEditSupportEqualityComparer : IEqualityComparer<IObjectEditSupport>
    {
        public bool Equals(IObjectEditSupport x, IObjectEditSupport y)
        {
            if (x == null || y ==null)
            {
                // Two nulls are equal, and a null is never equal to a non-null object.
                return x == null && y == null;
            }

            return x.ObjectId == y.ObjectId;
        }

        public int GetHashCode(IObjectEditSupport obj)
        {
            return obj.ObjectId.GetHashCode();
        }
    }
}
