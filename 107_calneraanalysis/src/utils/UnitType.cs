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
        Pixel
    }
}
