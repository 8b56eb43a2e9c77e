using System.ComponentModel;

namespace calnera.data.transformation.geometry
{
    /// <summary>
    /// The Description texts are the labels shown to users through the type converter.
    /// </summary>
    [TypeConverter(typeof(ShiftBoundaryHandlingEnumConverter))]
    public enum ShiftBoundaryHandling
    {
        [Description("Expand Volume")]
        EXPAND,
        
        [Description("Restrict to Intersection")]
        INTERSECTION,
        
        [Description("Maintain Original Volume")]
        MAINTAIN
    }

    public enum Axis
    {
        XAxis,
        YAxis,
        ZAxis,
        TimeAxis
    }
    
    // internal
    enum RotationOperation
    {
        Move = 0,
        Orientate = 1,
        Rotate = 2,		
        None = 3,		
    }

    /// <summary>
    /// The rotation angles among the free rotation's properties, by their index (0 is the plane
    /// preset, 4 on the interpolation and the scaling).
    /// </summary>
    public enum FreeDataRotationPropertyName
    {
        AngleAroundX = 1,
        AngleAroundY = 2,
        AngleAroundZ = 3
    }
}
