/*
 * Storage object whose NumericTypeId is the Marker constant 10, narrowed to a byte.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using calnera.objectstore;

namespace calnera.objectstore
{
    public class MarkerObject : StorageObject
    {
        public override byte NumericTypeId => (byte)ObjectTypes.Marker;
    }
}
