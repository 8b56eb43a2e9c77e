namespace calnera.objectstore
{
    /// <summary>
    /// Bit flags so several object parts can be requested together, for example Geometry | Tags
    /// equals 0x06.
    /// </summary>
    [Flags]
    public enum ObjectParts
    {
        None        = 0x00,
        Scope       = 0x01,
        Geometry    = 0x02,
        Tags        = 0x04,
        TrackLayout = 0x08,
        Children    = 0x10,
        Bounds      = 0x20,
        Color       = 0x40,
        Name        = 0x80,
        Attributes  = 0x100,
        Features    = 0x200,
        // The names the style rules use for the parts above.
        Mask        = Geometry,
        Track       = TrackLayout,
        // The names the feature descriptors use for the parts above.
        Nothing          = None,
        Geometries       = Geometry,
        RegionMask       = Geometry,
        Shape            = Geometry,
        Volume           = Geometry,
        Area             = Geometry,
        Segmentation     = Geometry,
        Mesh             = Geometry,
        Voxel            = Geometry,
        Contour          = Geometry,
        OutlinePoints    = Geometry,
        Foreground       = Geometry,
        Pixels           = Geometry,
        ScanLines        = Geometry,
        Layout           = TrackLayout,
        TraceLayout      = TrackLayout,
        Spots            = TrackLayout,
        Points           = Geometry,
        AnnotatedTag     = Tags,
        TagProperties    = Tags,
        BoundingBoxAbsolute = Bounds,
        Sizes            = Bounds,
        Min              = Bounds,
        Max              = Bounds,
        BoundingBoxShape = Bounds,
        ImageInformation = Scope,
        PixelSize        = Scope,
        Metadata         = Scope,
        DocumentScope    = Scope,
        All              = Scope | Geometry | Tags | TrackLayout | Children | Bounds | Color | Name | Attributes | Features,
    }
}
