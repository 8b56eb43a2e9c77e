namespace calnera.analysis.utils
{
    /// <summary>
    /// Measurement dimension used to interpret a size value.
    /// </summary>
    public enum UnitType
    {
        Diameter,
        Area,
        Volume,
        Pixel,
        Geometric = Diameter, BIOMEDICAL = Diameter // the spine tracer's (092) head size filter: diameters in micrometres
    }
}
