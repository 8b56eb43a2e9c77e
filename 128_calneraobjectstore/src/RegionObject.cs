/*
 * Storage object reporting the Region type constant, 20, narrowed to a byte.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using calnera.objectstore;

namespace calnera.objectstore
{
    public class RegionObject : StorageObject
    {
        public override byte NumericTypeId => (byte)ObjectTypes.Region;
    }
}
