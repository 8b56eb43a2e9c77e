using System;
using System.IO;
using System.Linq;

using calnera.browser.preferences;
using calnera.cudaManagement;

namespace DeepLearningTrainer.preferences
{
    /// <summary>
    /// The deep-learning trainer's settings, kept in the program's preferences. The defaults:
    /// 1000 steps of batch 8 (the example the training job's epoch count gives), tiles of 512
    /// (the debug sampling's region size), at most 100 epochs, learning rate 0.001, every sampled
    /// region kept (coverage threshold 0), the stable (BVH) sampling, CUDA off.
    /// </summary>
    internal static class DLTrainerPreferences
    {
        private const string SHOW_SAMPLED_REGIONS = "ShowSampledRegions";
        private const string NUM_OF_STEPS = "NumOfSteps";
        private const string PREFERRED_TILE_SIZE = "PreferredTileSize";
        private const string BATCH_SIZE = "BatchSize";
        private const string LEARNING_RATE = "LearningRate";
        private const string SAMPLING_COVERAGE_THRESHOLD = "SamplingCoverageThreshold";
        private const string USE_SIMPLE_SAMPLING_METHOD = "UseSimpleSamplingMethod";
        private const string MAX_NUM_OF_EPOCHS = "MaxNumOfEpochs";
        private const string DONT_SHOW_AGAIN_DRAWING_TIP = "DontShowAgainDrawingTip";
        private const string CUDA_ENABLED = "CudaEnabled";
        private const string CUDA_DEVICE_UUID = "CudaDeviceUuid";
        private const string CUSTOM_PYTHON_PATH = "CustomPythonPath";
        private const string ALL_CUSTOM_PYTHON_PATHS = "AllCustomPythonPaths";
        private const string USE_CUSTOM = "UseCustom";

        /// <summary>Local training needs a GPU with at least 8 GB of memory.</summary>
        private const long RequiredGPUMemory = 8L * 1024 * 1024 * 1024;

        private static IPreferencesNode Node => calnera.Browser.PreferencesService.getPreferencesRootNode("DeepLearningTrainer");

        /// <summary>Whether the sampling adds the regions it samples to the document (off unless set).</summary>
        public static bool ShowSampledRegions
        {
            get => Node.getBoolean(SHOW_SAMPLED_REGIONS, false);
            set => Node.setBoolean(SHOW_SAMPLED_REGIONS, value);
        }

        public static int NumOfSteps
        {
            get => Node.getInt32(NUM_OF_STEPS, 1000);
            set => Node.setInt32(NUM_OF_STEPS, value);
        }

        public static int PreferredTileSize
        {
            get => Node.getInt32(PREFERRED_TILE_SIZE, 512);
            set => Node.setInt32(PREFERRED_TILE_SIZE, value);
        }

        public static int BatchSize
        {
            get => Node.getInt32(BATCH_SIZE, 8);
            set => Node.setInt32(BATCH_SIZE, value);
        }

        public static double LearningRate
        {
            get => Node.getDouble(LEARNING_RATE, 0.001);
            set => Node.setDouble(LEARNING_RATE, value);
        }

        public static double SamplingCoverageThreshold
        {
            get => Node.getDouble(SAMPLING_COVERAGE_THRESHOLD, 0.0);
            set => Node.setDouble(SAMPLING_COVERAGE_THRESHOLD, value);
        }

        public static bool UseSimpleSamplingMethod
        {
            get => Node.getBoolean(USE_SIMPLE_SAMPLING_METHOD, false);
            set => Node.setBoolean(USE_SIMPLE_SAMPLING_METHOD, value);
        }

        public static int MaxNumOfEpochs
        {
            get => Node.getInt32(MAX_NUM_OF_EPOCHS, 100);
            set => Node.setInt32(MAX_NUM_OF_EPOCHS, value);
        }

        public static bool DontShowAgainDrawingTip
        {
            get => Node.getBoolean(DONT_SHOW_AGAIN_DRAWING_TIP, false);
            set => Node.setBoolean(DONT_SHOW_AGAIN_DRAWING_TIP, value);
        }

        public static bool CudaEnabled
        {
            get => Node.getBoolean(CUDA_ENABLED, false);
            set => Node.setBoolean(CUDA_ENABLED, value);
        }

        /// <summary>The chosen CUDA device; null when none is chosen.</summary>
        public static Guid? CudaDeviceUuid
        {
            get => Guid.TryParse(Node.getString(CUDA_DEVICE_UUID, null), out Guid uuid) ? uuid : (Guid?)null;
            set => Node.setString(CUDA_DEVICE_UUID, value?.ToString());
        }

        public static string CustomPythonPath
        {
            get => Node.getString(CUSTOM_PYTHON_PATH, null);
            set => Node.setString(CUSTOM_PYTHON_PATH, value);
        }

        /// <summary>The Python executables the user has chosen so far.</summary>
        public static string[] AllCustomPythonPaths
        {
            get => Node.getStringArray(ALL_CUSTOM_PYTHON_PATHS, new string[0]);
            set => Node.setStringArray(ALL_CUSTOM_PYTHON_PATHS, value);
        }

        /// <summary>Whether the custom Python runs the training instead of the default one.</summary>
        public static bool UseCustom
        {
            get => Node.getBoolean(USE_CUSTOM, false);
            set => Node.setBoolean(USE_CUSTOM, value);
        }

        /// <summary>The program's built-in Python if it is installed; null otherwise.</summary>
        public static string GetDefaultPythonPath()
        {
            string path = calnera.ScriptingSupport.Instance?.PythonEnvironmentFactory?.ForBuiltInPython()?.Path;
            return !string.IsNullOrEmpty(path) && File.Exists(path) ? path : null;
        }

        /// <summary>The Python the training runs with: the custom one if chosen, else the default one.</summary>
        public static string GetEffectivePythonPath()
        {
            return UseCustom ? CustomPythonPath : GetDefaultPythonPath();
        }

        public static bool CheckGPUMemoryRequirements(CudaSupport.CudaDevice device)
        {
            return device.GlobalMemory >= RequiredGPUMemory;
        }

        /// <summary>The index of the chosen device among the devices; the first one when it is not among them.</summary>
        public static int GetSelectedCudaDeviceIndex(CudaSupport.CudaDevice[] devices)
        {
            Guid? uuid = CudaDeviceUuid;
            int index = uuid == null ? -1 : Array.FindIndex(devices, d => d.Uuid == uuid.Value);
            return index >= 0 ? index : 0;
        }
    }

    /// <summary>
    /// Provides a record for logging the trainer's preferences.
    /// </summary>
    internal sealed record DLTrainerPreferencesLog
    {
        public int NumOfSteps { get; init; } = DLTrainerPreferences.NumOfSteps;
        public int PreferredTileSize { get; init; } = DLTrainerPreferences.PreferredTileSize;
        public int BatchSize { get; init; } = DLTrainerPreferences.BatchSize;
        public double LearningRate { get; init; } = DLTrainerPreferences.LearningRate;
        public double SamplingCoverageThreshold { get; init; } = DLTrainerPreferences.SamplingCoverageThreshold;
        public bool UseSimpleSamplingMethod { get; init; } = DLTrainerPreferences.UseSimpleSamplingMethod;
        public int MaxNumOfEpochs { get; init; } = DLTrainerPreferences.MaxNumOfEpochs;
        public bool CudaEnabled { get; init; } = DLTrainerPreferences.CudaEnabled;
        public Guid? CudaDeviceUuid { get; init; } = DLTrainerPreferences.CudaDeviceUuid;
        public string PythonPath { get; init; } = DLTrainerPreferences.GetEffectivePythonPath();
    }
}
