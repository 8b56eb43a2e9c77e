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
        Geometric        = Geometry, // the draw tool (109): the parts its region masks are read from
        RegionMask       = Geometry,
        Shape            = Geometry,
        Volume           = Geometry,
        Area             = Geometry,
        Segmentation     = Geometry,
        Mesh             = Geometry,
        Voxel            = Geometry,
        Contour          = Geometry | Bounds, // an outline is read with the box it lies in
        OutlinePoints    = Geometry,
        Foreground       = Geometry,
        Pixels           = Geometry,
        ScanLines        = Geometry,
        Layout           = TrackLayout,
        TraceLayout      = TrackLayout,
        Bounds2D = Bounds, Bounds_bf = Bounds, Geometry_bf = Geometry, Event = TrackLayout, // the names the track tool (077) uses
        ChildIds = Children, State = Bounds | TrackLayout, // the names the object figure source (026) uses; what it reads of an object besides geometry is its bounds, of a track its layout
        Spots            = TrackLayout,
        Envelope = Geometry, Statistics = Bounds, TagIds = Tags, // the spine tracer and trace-to-segment conversion (092): the region mask; statistics as Statistic; the tags
        Points           = Geometry,
        AnnotatedTag     = Tags,
        TagProperties    = Tags,
        BoundingBoxAbsolute = Bounds,
        Sizes            = Bounds,
        Min              = Bounds,
        Max              = Bounds,
        BoundingBoxShape = Geometry | Bounds, // the symmetry feature (104) reads the object's mask (its shape) in its box
        ImageInformation = Scope,
        PixelSize        = Scope,
        Metadata         = Scope,
        DocumentScope    = Scope,
        Parts            = Scope,
        ImageStatistics  = Scope,
        NativeData       = Scope,
        OpsLayers        = Scope,
        Info             = Scope | Bounds, // an object's info: its scope and its box
        Glimpse          = Info, // the draw tool's (109) name for the quick look it lists a class's objects with (their ids) before it adds the geometry
        Primary          = Bounds,
        Object           = Bounds,
        Header           = Bounds,
        Rest             = Bounds,
        Location         = Bounds,
        Statistic        = Bounds,
        BoundingBoxIntensity = Bounds,
        RowData          = Geometry,
        Core             = Geometry,
        GEOMETRIES       = Geometry,
        Central          = TrackLayout,
        IndicesParts     = TrackLayout,
        Common           = TrackLayout,
        Base             = TrackLayout,
        Prior            = TrackLayout,
        BaseLevelLabel   = TrackLayout,
        LabelSystem      = TrackLayout,
        Parent           = Children,
        Parents          = Children,
        Properties       = Attributes,
        MEASUREMENTS     = Features,
        WorldChain       = Scope, // the name the object classification rules (071) use: the scope's world chain (pixel size)
        RelatedObjects   = Children, MetaData = Scope | Name | Color | Attributes, Outlines = Geometry, Regions = Geometry, AllGeometries = Geometry, ObjectType = Scope, CORE = Core, // the names the object table (109) loads with
        Collections = All, Relations = Children, // the names the 4D viewer's object loading (144) uses for all parts and the relations
        All              = Scope | Geometry | Tags | TrackLayout | Children | Bounds | Color | Name | Attributes | Features,
    }
}
