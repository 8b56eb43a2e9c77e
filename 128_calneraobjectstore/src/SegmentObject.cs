/*
 * Parent object of the Segment type that carries an unmapped Mesh. DeepCopy extends the base copy
 * by passing along the same Mesh instance, not a duplicate.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calnera.objectstore
{
    public class SegmentObject : ParentObject
    {
        public override byte NumericTypeId => (byte)ObjectTypes.Segment;

        [NotMapped]
        public Mesh Mesh { get; set; }

        public override StorageObject DeepCopy()
        {
            var result = (SegmentObject)base.DeepCopy();
            result.Mesh = Mesh;
            return result;
        }
    }
}
