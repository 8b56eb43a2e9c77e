using calnera.objectstore.styles;

namespace calnera.visionui
{
    public partial struct ObjectViewSettings
    {
        /// <summary>
        /// Which objects the views draw with a bounding box: the object style default the object
        /// settings palette (109) sets, read back from here when the palette refreshes.
        /// </summary>
        public ObjectBoundingBoxMode BoundingBox => ObjectStyleDefaults.BoundingBoxMode;
    }
}
