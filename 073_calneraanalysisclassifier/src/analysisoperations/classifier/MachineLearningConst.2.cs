/*
 * String keys for machine learning preferences: a section name, plus keys for showing Gini
 * importance, choosing the computation method, limiting and tuning automatic feature selection,
 * and trying GPU inference.
 */
namespace analysisoperations.classifier
{
    public static class MachineLearningConst
    {
        public const string MACHINELEARNING_PREFERENCES = "MachineLearning";
        public const string MACHINELEARNING_SHOWGINIIMPORTANCE = "show_gini_importance";
        public const string MACHINELEARNING_CUDACOMPUTATION = "Computation_Method";

        public const string MACHINELEARNING_AUTOFEATURES_MAX = "auto_feature_selection_max_number";
        public const string MACHINELEARNING_AUTOFEATURES_REMOVENOINFLUENCE = "remove_features_with_no_influence";
        public const string MACHINELEARNING_AUTOFEATURES_OPTIMIZESPEED = "optimize_auto_features_for_speed";

        public const string MACHINELEARNING_GPU_INFERENCE = "try_use_GPU_for_Inference";
    }
}
