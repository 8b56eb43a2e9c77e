namespace calnera.objectstore
{
    /// <summary>
    /// The stored object types; the values are those of <see cref="ObjectTypes"/>.
    /// </summary>
    public enum ObjectType : byte
    {
        Object = ObjectTypes.Object,
        Marker = ObjectTypes.Marker,
        MultiMarker = ObjectTypes.MultiMarker,
        Region = ObjectTypes.Region,
        Segment = ObjectTypes.Segment,
        Track = ObjectTypes.Track,
        Trace = ObjectTypes.Trace,
        Group = ObjectTypes.Group,
        Surface = ObjectTypes.Surface,
        Parent = ObjectTypes.Parent,
        Line3DGeometry = ObjectTypes.Line3D,
        Distribution = 35, // a segment-like type the object figure source (026) loads; this store version writes none
        BranchPoint = 100, SubSetGroup = 110, GroupGroup = 120, // no stored object has these types (not in ObjectTypes.GetAll)
        Annotation = 130, Roi3d = 131, Roi4d = 132, Note = 133, // annotation types the batch analysis regions dialog (088) asks for; this store version writes none
        Reference = 134, Bud = 140, ProvenanceLink = 150, Spot = 160, // the 4D viewer's (144) drawn kinds and track spots; this store version writes none
        RegionMask = 170, CompositeRegionMask = 171, GeometricRegionMask = 172, // mask-only kinds the symmetry feature (104) accepts besides segments; this store version writes none
    }
}
