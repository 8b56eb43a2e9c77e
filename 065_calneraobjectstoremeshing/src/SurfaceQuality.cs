namespace calnera.objectstore.meshing
{
    public enum SurfaceQuality
    {
        /// <summary>
        /// Default is 0 and is the implicit quality when none is given; the others run from
        /// coarsest to Native.
        /// </summary>
        Default,
        ExtraLow,
        VeryLow,
        Low,
        Medium,
        High,
        VeryHigh,
        Native,
        Ultra = VeryHigh // the 4D viewer's (144) name for the level above High
    }
}
