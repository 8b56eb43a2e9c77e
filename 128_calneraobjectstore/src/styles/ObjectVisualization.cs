namespace calnera.objectstore.styles;

/// <summary>
/// How an object is drawn.
/// </summary>
public enum ObjectVisualization
{
    Undefined,
    CentroidFixed,
    CentroidApproximated,
    Surface,
    Outline,
    Filled,
    Hidden,
    Contour, Image = Filled, // the display styles of the analysis preview
    // The names the surface preview rule and the style preferences use.
    Volume = Surface,
    Geometry = Outline, // the ML palette's class styles: drawn from the object's geometries, as Outline is
    Default = Undefined,
    // The object style dialog's (082) choices: segmented voxels, contours, bounding boxes, or none stored.
    SegmentedVoxel = Surface, Contours = Contour, BoundingBoxes = CentroidApproximated, None = Undefined,
    Line = 8, Cone = 9, Centriod = CentroidFixed, BoundingBox = CentroidApproximated, Area = Surface, Faces = Surface, SURFACE = Surface, Surface3D = Surface, Mesh = Surface, SimpleHead = Cone, // the 3D modes of the 4D viewer (144): traces as lines or cones, objects as centroid, approximating box or surface
    Center = Line // the trace tool's (086) style of the trace being edited: drawn as its centre line
}
