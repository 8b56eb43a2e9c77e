/*
 * Parent object whose numeric type identifier is the Group constant.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace calnera.objectstore
{

    public class GroupObject : ParentObject
    {
        public override byte NumericTypeId => (byte)ObjectTypes.Group;
    }
}
