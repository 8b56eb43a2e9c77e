namespace calnera.analysis.classifier
{
    /// <summary>
    /// Kinds of scikit models
    /// </summary>
    public enum MLSciKitModel
    {
        /// <summary>
        /// RandomForest is value 0, so an unset field of this type reads as RandomForest.
        /// </summary>
        RandomForest,
        MLPC,
        HistogramBoosting,
        PCA
    }
}
