/*
 * Converts MLSciKitModel values to and from fixed name strings so that a model choice can be
 * stored as text and read back. Both directions fall back to RandomForest for anything they do not
 * recognise.
 */
namespace calnera.analysis.classifier
{
    public static class MLSciKitModelSerialization
    {
        private const string RandomForestString = "RandomForest";
        private const string HistogramBoostingString = "HistogramBoosting";
        private const string MLPCString = "MLPC";
        private const string PCAString = "PCA";

        public static string ToString(MLSciKitModel model)
        {
            switch (model)
            {
                case MLSciKitModel.RandomForest:
                    return RandomForestString;
                case MLSciKitModel.HistogramBoosting:
                    return HistogramBoostingString;
                case MLSciKitModel.MLPC:
                    return MLPCString;
                case MLSciKitModel.PCA:
                    return PCAString;
                default:
                    // Enum values without a case, including undefined numeric values, are written
                    // as RandomForest.
                    return RandomForestString;
            }
        }

        public static MLSciKitModel FromString(string str)
        {
            // Matching is exact and case-sensitive, and a null or unknown string reads back as
            // RandomForest; for example, "pca" gives RandomForest, not PCA.
            switch (str)

            {
                case RandomForestString:
                    return MLSciKitModel.RandomForest;
                case HistogramBoostingString:
                    return MLSciKitModel.HistogramBoosting;
                case MLPCString:
                    return MLSciKitModel.MLPC;
                case PCAString:
                    return MLSciKitModel.PCA;
                default:
                    return MLSciKitModel.RandomForest;
            }
        }
    }
}
