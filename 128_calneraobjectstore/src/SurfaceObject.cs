/*
 * Storage object of the surface type carrying a Mesh; its deep copy starts from the base copy and
 * assigns it this object's Mesh.
 */
namespace calnera.objectstore
{
    public class SurfaceObject : StorageObject
    {

        public override byte NumericTypeId => (byte)ObjectType.Surface;

        public virtual Mesh Mesh { get; set; }

        public override StorageObject DeepCopy()
        {
            var copy = (SurfaceObject)base.DeepCopy();
            copy.Mesh = Mesh;
            return copy;
        }

    }
}
