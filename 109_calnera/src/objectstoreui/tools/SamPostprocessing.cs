namespace calnera.objectstoreui.tools
{
    /// <summary>
    /// Postprocessing of SAM results
    /// </summary>
    public enum SamPostprocessing
    {
        /// <summary>
        /// No postprocessing
        /// </summary>
        None,

        /// <summary>
        /// Discard small parts
        /// </summary>
        DiscardSmalls,

        /// <summary>
        /// Keep the largest part only
        /// </summary>
        LargestOnly,
        Nothing = None, // the SAM draw tool's name for no postprocessing
    }
}
