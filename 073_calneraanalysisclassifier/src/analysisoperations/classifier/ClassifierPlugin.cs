/*
 * Registers the classifier's analysis operations with the host and exposes the machine-learning
 * preferences those operations read. The host asks the plugin for its "analysis" extension object
 * and gets the plugin itself back. It then calls RegisterAnalysisExtensions, which adds five
 * operation types. The static preferences class opens one preferences node on first use and caches
 * it. Every setting is then read or written under a fixed key with a fixed default, so all callers
 * see the same stored values.
 */
using calnera;
using calnera.analysis.classifier;
using calnera.analysis.classifier.operation.scikit;
using calnera.browser.preferences;
using calnera.analysis;
using calnera.browser.runtime;
using calnera.analysis.classifier.operation.vigra;

namespace analysisoperations.classifier
{
    public class ClassifierPlugin : AnalysisExtensionProvider, IPlugin
    {
        #region Implementation of IPlugin

        /// <summary>
        /// Only the "analysis" extension point is served, and the plugin object itself is that
        /// extension; any other id gets null.
        /// </summary>
        object IPlugin.getExtensionObject(string extensionPointId)
        {
            if (extensionPointId == "analysis")
                return this;
            return null;
        }

        #endregion

        #region Implementation of AnalysisExtensionProvider
        /// <summary>
        /// The registry receives operation types rather than instances.
        /// </summary>
        void AnalysisExtensionProvider.RegisterAnalysisExtensions(AnalysisExtensionRegistry analysisRegistry)
        {
            analysisRegistry.RegisterOperation(typeof(IlastikSegmentationOperation));
            analysisRegistry.RegisterOperation(typeof(IlastikFilterOperation));
            analysisRegistry.RegisterOperation(typeof(ClassifierFilterOperation));
            analysisRegistry.RegisterOperation(typeof(ClassifierSegmentationOperation));
            analysisRegistry.RegisterOperation(typeof(ObjectClassificationOperation));
        }
        #endregion
    }

    public static class MachineLearningPreferencens
    {
        /// <summary>
        /// Cached node; it stays null until a lookup succeeds.
        /// </summary>
        private static IPreferencesNode m_preferenceNode;

        public static IPreferencesNode PreferencesNode
        {
            get
            {
                // A failed lookup returns null without caching anything, so the next access tries
                // the lookup again.
                if (m_preferenceNode == null)
                {
                    try
                    {
                        m_preferenceNode = Browser.PreferencesService.getPreferencesRootNode("MachineLearning");
                    }
                    catch
                    {
                        return null;
                    }
                }
                return m_preferenceNode;
            }
        }

        /// <summary>
        /// Only ISPC and VIGRA are taken from storage as they stand. A stored CUDA, unknown text or
        /// a missing node all fall through to the hardware check, so CUDA is returned only when
        /// acceleration is available and ISPC otherwise.
        /// </summary>
        public static MLComputationMethod PreferenceCudaComputation
        {
            get
            {
                if (PreferencesNode != null)
                {
                    var storedValue = PreferencesNode.getString("Computation_Method", MLComputationMethod.CUDA.ToString());

                    if (storedValue == MLComputationMethod.ISPC.ToString())
                    {
                        return MLComputationMethod.ISPC;
                    }
                    else if (storedValue == MLComputationMethod.VIGRA.ToString())
                    {
                        return MLComputationMethod.VIGRA;
                    }
                }

                if (IplUtil.CanBeHardWareAccelerated)
                {
                    return MLComputationMethod.CUDA;
                }
                else
                {
                    return MLComputationMethod.ISPC;
                }


            }

            set
            {
                // Stores the enum name; a value outside the three known members is stored as CUDA.
                switch (value)
                {
                    case MLComputationMethod.CUDA:
                        PreferencesNode.setString("Computation_Method", MLComputationMethod.CUDA.ToString());
                        break;
                    case MLComputationMethod.ISPC:
                        PreferencesNode.setString("Computation_Method", MLComputationMethod.ISPC.ToString());
                        break;
                    case MLComputationMethod.VIGRA:
                        PreferencesNode.setString("Computation_Method", MLComputationMethod.VIGRA.ToString());
                        break;
                    default:
                        PreferencesNode.setString("Computation_Method", MLComputationMethod.CUDA.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// The remaining settings are plain key reads and writes with these defaults: Gini
        /// importance off, at most 28 automatically selected features, speed optimisation off,
        /// removal of features without influence on, GPU inference off.
        /// </summary>
        public static bool PreferenceShowGiniImportance
        {
            get => PreferencesNode.getBoolean("show_gini_importance", false);
            set => PreferencesNode.setBoolean("show_gini_importance", value);
        }

        public static int PreferenceMaxAutoFeatures
        {
            get => PreferencesNode.getInt32("auto_feature_selection_max_number", 28);
            set => PreferencesNode.setInt32("auto_feature_selection_max_number", value);
        }
        public static bool PreferenceOptimizeAutoFeaturesForSpeed
        {
            get => PreferencesNode.getBoolean("optimize_auto_features_for_speed", false);
            set => PreferencesNode.setBoolean("optimize_auto_features_for_speed", value);
        }

        public static bool PreferenceRemoveFeaturesWithNoInfluence
        {
            get => PreferencesNode.getBoolean("remove_features_with_no_influence", true);
            set => PreferencesNode.setBoolean("remove_features_with_no_influence", value);
        }

        public static bool PreferenceUseGPUForInference
        {
            get => PreferencesNode.getBoolean("try_use_GPU_for_Inference", false);
            set => PreferencesNode.setBoolean("try_use_GPU_for_Inference", value);
        }
    }
}
