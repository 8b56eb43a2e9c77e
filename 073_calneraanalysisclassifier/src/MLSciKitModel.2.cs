/*
 * Enumerates four model kinds: RandomForest, MLPC, HistogramBoosting and PCA.
 */
namespace calnera.analysis.classifier
{
    public enum MLSciKitModel { RandomForest, MLPC, HistogramBoosting, PCA }
}
