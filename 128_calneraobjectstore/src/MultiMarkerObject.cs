/*
 * Storage object reporting the MultiMarker type constant as its byte identifier.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace calnera.objectstore
{
    public class MultiMarkerObject : StorageObject
    {
        public override byte NumericTypeId => (byte)ObjectTypes.MultiMarker;
    }
}
