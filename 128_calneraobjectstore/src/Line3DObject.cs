/*
 * Storage object reporting the Line3D type constant, which ObjectTypes names 3D Polyline.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using calnera.objectstore;

namespace calnera.objectstore
{
    public class Line3DObject : StorageObject
    {
        public override byte NumericTypeId => (byte)ObjectTypes.Line3D;
    }
}
