namespace calnera.analysis.classifier
{
    /// <summary>
    /// Device used for the machine learning computation
    /// </summary>
    public enum MLComputationMethod
    {
        /// <summary>
        /// Declaration order fixes the values: CUDA is 0, the default for an unset field.
        /// </summary>
        CUDA,
        ISPC,
        VIGRA
    }
}
