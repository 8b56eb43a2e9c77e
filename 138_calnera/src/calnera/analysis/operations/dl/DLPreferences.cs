using calnera.browser.preferences;

namespace calnera.analysis.operations.dl
{
    /// <summary>
    /// Deep-learning settings stored under the "DeepLearning" preferences root; without a
    /// preferences service the defaults apply.
    /// </summary>
    public static class DLPreferences
    {
        private static IPreferencesNode PreferencesNode
        {
            get
            {
                try
                {
                    return Browser.PreferencesService?.getPreferencesRootNode("DeepLearning");
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>Tiles per inference call when the model leaves the batch size open.</summary>
        public static int BatchSize => PreferencesNode?.getInt32("batch_size", 8) ?? 8;

        /// <summary>Iterations of the Cellpose flow following that builds the masks.</summary>
        public static int CellposeNumOfIterations => PreferencesNode?.getInt32("cellpose_iterations", 200) ?? 200;

        /// <summary>Sigma of the smoothing of the Cellpose network output; 0 smooths nothing.</summary>
        public static double CellposeSmoothNetworkOutputSigma => PreferencesNode?.getDouble("cellpose_smooth_sigma", 0.0) ?? 0.0;

        /// <summary>Whether the image-to-image operation offers its output range for editing.</summary>
        public static bool ShowOutputRange => PreferencesNode?.getBoolean("show_output_range", false) ?? false;

        /// <summary>Use the older CUDA session settings.</summary>
        public static bool ONNXGpuSettingsLegacy => PreferencesNode?.getBoolean("onnx_gpu_settings_legacy", false) ?? false;

        /// <summary>Run the ONNX graph's independent nodes in parallel.</summary>
        public static bool ONNXParallelExecutionMode => PreferencesNode?.getBoolean("onnx_parallel_execution", false) ?? false;
    }
}
