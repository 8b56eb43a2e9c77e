/*
 * Exposes meshing settings as static properties over one lazily obtained preferences node, and
 * re-raises the node's Changed notifications through a static event. Each integer or float
 * property clamps to a fixed range on both read and write, so callers never receive an
 * out-of-range value. Booleans pass straight through. Quality settings are stored as integers and
 * cast to SurfaceQuality.
 */
using calnera.browser.preferences;

using System;

namespace calnera.objectstore.meshing.preferences
{
    public class MeshingPreferences
    {
        /// <summary>
        /// Set on first access through Node and reused afterwards.
        /// </summary>
        private static IPreferencesNode m_node;

        private const string Key_IsoSurfaceSmoothing = "IsoSurfaceSmoothing";
        private const string Key_IsoSurfaceError = "IsoSurfaceError";
        private const string Key_IsoSurfaceQuality = "IsoSurfaceQuality";
        private const string Key_ExportSurfaceSmoothing = "ExportSurfaceSmoothing";
        private const string Key_ExportSurfaceQuality = "ExportSurfaceQuality";
        private const string Key_ParallelMeshCount = "ParallelMeshCount";
        private const string Key_ParallelMeshPatchCount = "ParallelMeshPatchCount";
        private const string Key_MemoryConsumptionByMeshThread = "MemoryConsumptionByMeshThread";
        private const string Key_UseOriginalTraceMeshes = "UseOriginalTraceMeshes";
        private const string Key_TubeStripSegmentCount = "TubeStripSegmentCount";
        private const string Key_UseISPC = "UseISPC";
        private const string Key_BinarySmoothing = "BinarySmoothing";
        private const string Key_BinarySmoothingWindowSize = "BinarySmoothingWindowSize";
        private const string Key_MeshCacheDisabled = "DisableMeshCache";

        public const string Key_LiveSurfaceQualityLow = "LiveSurfaceQualityLow";
        public const string Key_LiveSurfaceSmoothing100 = "LiveSurfaceSmoothing100";

        public const string Key_ErrorToleranceFactor = "ErrorToleranceFactor";
        public const string Key_MaxSurfaceAreaMetricRatio = "MaxSurfaceAreaMetricRatio";
        public const string Key_MaxRejectedMeshesCount = "MaxRejectedMeshesCount";

        /// <summary>
        /// Raised with a null sender whenever the node reports a change.
        /// </summary>
        public static event EventHandler<PreferencesNodeChangedEventArgs> Changed;

        /// <summary>
        /// Assigning each listed property to itself reads the clamped stored value, or the default,
        /// and writes it back. From the class's first use, these keys therefore hold in-range
        /// values in the node. This also creates the node and hooks its Changed event. Properties
        /// not listed here, such as IsoSurfaceSmoothing, are written only when set.
        /// </summary>
        static MeshingPreferences()
        {
            MaxParallelMeshCount = MaxParallelMeshCount;
            MaxParallelMeshPatchCount = MaxParallelMeshPatchCount;
            UseOriginalTraceMeshes = UseOriginalTraceMeshes;
            TubeStripSegmentCount = TubeStripSegmentCount;
            LiveSurfaceSmoothing = LiveSurfaceSmoothing;

            ErrorToleranceFactor = ErrorToleranceFactor;
            MaxSurfaceAreaMetricRatio = MaxSurfaceAreaMetricRatio;
            IsMeshCacheDisabled = IsMeshCacheDisabled;
            IsBinarySmoothingEnabled = IsBinarySmoothingEnabled;
            BinarySmoothingWindowSize = BinarySmoothingWindowSize;
            MaxRejectedMeshesCount = MaxRejectedMeshesCount;
        }

        public static int MaxParallelMeshCount
        {
            get
            {
                var value = GetInt32(Key_ParallelMeshCount, 2, -1, 256);
                // After clamping to [-1, 256], a stored 0 reads as -1. Examples: 0 gives -1, 300
                // gives 256, -5 gives -1. The setter does not map 0, so setting 0 stores 0, which
                // reads back as -1.
                return value < -1 || value == 0 ? -1 : value;
            }
            set
            {
                SetInt32(Key_ParallelMeshCount, value, -1, 256);
            }
        }

        public static int MaxParallelMeshPatchCount
        {
            get
            {
                var value = GetInt32(Key_ParallelMeshPatchCount, 2, -1, 256);
                // Same clamp and 0-to-minus-one mapping as MaxParallelMeshCount.
                return value < -1 || value == 0 ? -1 : value;
            }
            set
            {
                SetInt32(Key_ParallelMeshPatchCount, value, -1, 256);
            }
        }

        public static int IsoSurfaceSmoothing
        {
            get
            {
                return GetInt32(Key_IsoSurfaceSmoothing, 10, 0, 40);
            }
            set
            {
                SetInt32(Key_IsoSurfaceSmoothing, value, 0, 40);
            }
        }

        public static bool UseOriginalTraceMeshes
        {
            get
            {
                return Node.getBoolean(Key_UseOriginalTraceMeshes, true);
            }
            set
            {
                Node.setBoolean(Key_UseOriginalTraceMeshes, value);
            }
        }

        public static int TubeStripSegmentCount
        {
            get
            {
                // Range 5 to 100, so a value below 5 reads and stores as 5.
                return GetInt32(Key_TubeStripSegmentCount, 10, 5, 100);
            }
            set
            {
                SetInt32(Key_TubeStripSegmentCount, value, 5, 100);
            }
        }

        public static int IsoSurfaceError
        {
            get
            {
                return GetInt32(Key_IsoSurfaceError, 20, 0, 100);
            }
            set
            {
                SetInt32(Key_IsoSurfaceError, value, 0, 100);
            }
        }

        public static SurfaceQuality IsoSurfaceQuality
        {
            get
            {
                // An integer clamped to 2..7 with default 4, then cast. Setting a quality whose
                // value is 9 stores 7.
                return (SurfaceQuality)GetInt32(Key_IsoSurfaceQuality, 4, 2, 7);
            }
            set
            {
                SetInt32(Key_IsoSurfaceQuality, (int)value, 2, 7);
            }
        }

        public static int LiveSurfaceSmoothing
        {
            get
            {
                // Stored under the key LiveSurfaceSmoothing100, range 0 to 10000, default 100.
                return GetInt32(Key_LiveSurfaceSmoothing100, 100, 0, 10000);
            }

            set
            {
                SetInt32(Key_LiveSurfaceSmoothing100, value, 0, 10000);
            }
        }

        public static int ExportSurfaceSmoothing
        {
            get
            {
                return GetInt32(Key_ExportSurfaceSmoothing, 5, 0, 50);
            }
            set
            {
                SetInt32(Key_ExportSurfaceSmoothing, value, 0, 50);
            }
        }

        public static bool UseISPC
        {
            get
            {
                return Node.getBoolean(Key_UseISPC, true);
            }
            set
            {
                Node.setBoolean(Key_UseISPC, value);
            }
        }

        public static float ErrorToleranceFactor
        {
            get
            {
                // The default comes from ObjectMeshingSettings. Whatever the node returns is
                // clamped to [0.001, 100], so a stored 0 reads as 0.001.
                return GetFloat(Key_ErrorToleranceFactor, ObjectMeshingSettings.DefaultErrorToleranceFactor, 0.001F, 100);
            }
            set
            {
                SetFloat(Key_ErrorToleranceFactor, value, 0.001F, 100);
            }
        }

        public static float MaxSurfaceAreaMetricRatio
        {
            get
            {
                // Clamped to [0, 10], with the default taken from ObjectMeshingSettings.
                return GetFloat(Key_MaxSurfaceAreaMetricRatio, ObjectMeshingSettings.DefaultMaxSurfaceAreaMetricRatio, 0F, 10F);
            }
            set
            {
                SetFloat(Key_MaxSurfaceAreaMetricRatio, value, 0F, 10F);
            }
        }

        public static bool IsBinarySmoothingEnabled
        {
            get
            {
                return Node.getBoolean(Key_BinarySmoothing, true);
            }
            set
            {
                Node.setBoolean(Key_BinarySmoothing, value);
            }
        }

        public static int BinarySmoothingWindowSize
        {
            get
            {
                return GetInt32(Key_BinarySmoothingWindowSize, 3, 0, 1000);
            }
            set
            {
                SetInt32(Key_BinarySmoothingWindowSize, value, 0, 1000);
            }
        }

        public static int MaxRejectedMeshesCount
        {
            get
            {
                return GetInt32(Key_MaxRejectedMeshesCount, 50, 0, 1000);
            }

            set
            {
                SetInt32(Key_MaxRejectedMeshesCount, value, 0, 1000);
            }
        }

        public static SurfaceQuality LiveSurfaceQuality
        {
            get
            {
                // Range 1 to 6, one below IsoSurfaceQuality's 2 to 7.
                return (SurfaceQuality)GetInt32(Key_LiveSurfaceQualityLow, 2, 1, 6);
            }
            set
            {
                SetInt32(Key_LiveSurfaceQualityLow, (int)value, 1, 6);
            }
        }

        public static SurfaceQuality ExportSurfaceQuality
        {
            get
            {
                // Range 1 to 6, default 5. A value outside the range is pulled to the nearest
                // bound on read and write.
                return (SurfaceQuality)GetInt32(Key_ExportSurfaceQuality, 5, 1, 6);
            }
            set
            {
                SetInt32(Key_ExportSurfaceQuality, (int)value, 1, 6);
            }
        }

        public static int MemoryConsumptionByMeshThread
        {
            get
            {
                return GetInt32(Key_MemoryConsumptionByMeshThread, 4, 1, 256);
            }
            set
            {
                SetInt32(Key_MemoryConsumptionByMeshThread, value, 1, 256);
            }
        }

        public static bool IsMeshCacheDisabled
        {
            get
            {
                // Defaults to true when the product reports a server, and to false when no product
                // is available.
                return Node.getBoolean(Key_MeshCacheDisabled, Browser.Product?.IsServer ?? false);
            }
            set
            {
                Node.setBoolean(Key_MeshCacheDisabled, value);
            }
        }

        private static int GetInt32(string key, int defaultValue, int minValue, int maxValue)
        {
            // Min and then Max clamp into [minValue, maxValue]. Example: with range 0..40, a
            // stored 45 reads as 40 and a stored -3 reads as 0. The stored value itself is left
            // unchanged.
            return Math.Max(Math.Min(Node.getInt32(key, defaultValue), maxValue), minValue);
        }

        private static void SetInt32(string key, int value, int minValue, int maxValue)
        {
            // Clamped before storing, so this path never writes an out-of-range value to the node.
            int adjustedValue = Math.Max(Math.Min(value, maxValue), minValue);
            Node.setInt32(key, adjustedValue);
        }

        private static float GetFloat(string key, float defaultValue, float minValue, float maxValue)
        {
            // Float counterpart of GetInt32, with the same clamp order.
            return Math.Max(Math.Min(Node.getFloat(key, defaultValue), maxValue), minValue);
        }

        private static void SetFloat(string key, float value, float minValue, float maxValue)
        {
            // Float counterpart of SetInt32.
            float adjustedValue = Math.Max(Math.Min(value, maxValue), minValue);
            Node.setFloat(key, adjustedValue);
        }

        private static IPreferencesNode Node
        {
            get
            {
                // The node is fetched and its Changed event subscribed only once; later accesses
                // find m_node set.
                if (m_node == null)
                {
                    m_node = Browser.PreferencesService.getPreferencesRootNode("calnera.vision4d.plugin.eveviewer");
                    m_node.Changed += node_Changed;
                }
                return m_node;
            }
        }

        private static void node_Changed(object sender, PreferencesNodeChangedEventArgs e)
        {
            // The sender is null because the class is static and has no instance to pass.
            Changed?.Invoke(null, e);
        }
    }
}
