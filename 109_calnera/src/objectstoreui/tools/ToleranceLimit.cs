namespace calnera.objectstoreui.tools
{
    /// <summary>
    /// Defines about which limits should run the flooding algorithm
    /// </summary>
    public enum ToleranceLimit
    {
        // The flodding algorithm stops for values lower than tolerance
        LOWER,

        // The flodding algorithm stops for values bigger than tolerance
        UPPER,

        // The flodding algorithm stops for values lower or bigger then tolerance
        BOTH
    }
}
