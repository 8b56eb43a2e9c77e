namespace calnera.eveviewer.palettes
{
    /// <summary>
    /// The length units surfaces are imported in, numbered as the import dialog lists them (pm to km); the dialog
    /// offers no decimetres.
    /// </summary>
    internal enum ImportUnitOfMeasure
    {
        Picometers,
        Nanometers,
        Micrometers,
        Millimiter,
        Centimeters,
        Meters,
        Kilometers,
        Decimeters,
    }
}
