/*
 * Groups preference keys as string constants: one section name, then the keys of the
 * machine-learning settings stored under that section.
 */
namespace analysisoperations.classifier
{
    /// <summary>
    /// Preference names 
    /// </summary>
	public static class MachineLearningConst
	{
        public const string MACHINELEARNING_PREFERENCES = "MachineLearning";

        public const string MACHINELEARNING_SHOWGINIIMPORTANCE = "show_gini_importance";
        public const string MACHINELEARNING_CUDACOMPUTATION = "Computation_Method";

        /// <summary>
        /// Key for the upper limit of features picked by automatic selection; the three keys after
        /// it hold boolean switches.
        /// </summary>
        public const string MACHINELEARNING_AUTOFEATURES_MAX = "auto_feature_selection_max_number";
        public const string MACHINELEARNING_AUTOFEATURES_REMOVENOINFLUENCE = "remove_features_with_no_influence"; //bool
        public const string MACHINELEARNING_AUTOFEATURES_OPTIMIZESPEED = "optimize_auto_features_for_speed"; //bool
        public const string MACHINELEARNING_GPU_INFERENCE = "try_use_GPU_for_Inference"; //bool

    }
}
