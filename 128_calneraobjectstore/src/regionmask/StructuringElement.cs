namespace calnera.objectstore.regionmask;

public enum StructuringElement
{
    /// <summary>
    /// Sphere-like geometric structuring element, combining differently 
    /// sized Ball-, Box- and Octagon-Elements
    /// </summary>
    Ball,

    /// <summary>
    /// Box-like geometric structuring element, squared size of the passed structuring element
    /// </summary>
    Box,

    /// <summary>
    /// Octagon-like geometric structuring element, combining differently 
    /// sized cuboids
    /// </summary>
    Octagon
}
