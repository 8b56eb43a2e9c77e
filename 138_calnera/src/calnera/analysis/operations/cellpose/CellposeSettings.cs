using System.Drawing;
using System.Reflection;
using calnera.analysis.preferences;
using calnera.analysis.segmentation;
using calnera.analysis.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace calnera.analysis.operations.cellpose
{
    /// <summary>
    /// #### Container parameters
    ///
    /// No container parameters, settings are automatically optimized.
    ///
    /// #### General Settings
    ///
    /// | Name | Value |
    /// | --- | ----------- |
    /// | ModelFilePath | In this field the path to the model directory containing the Cellpose.pt file can be selected, if none is selected the pretrained model is used. |
    /// | Use optimized border overlap | Improve the prediction by overlapping tiles at their borders. |
    /// | Expected diameter | Diameter of the expected object as number of pixels for the sum of both dimensions. If active, the images are rescaled according to this value. If inactive, the estimation is performed for each individual containers based on the estimation model. |
    ///
    /// #### Advanced Settings
    ///
    /// | Name | Value |
    /// | --- | ----------- |
    /// | Expected diameter active | If active (default), rescale images according to the 'Expected diameter' parameter and perform the inference with this setting for the scaling. If inactive, estimate the diameter per container based on the deep neural network. In this case, the estimation requires image tiles with a sufficient amount of foreground and background pixels. |
    /// | Diameter | Number of pixels of the expected diameter. This value is multiplied with the image resoluation. Thus using the original resolution, the average pixel dimension of this object should be entered. |
    /// | Lower Quantile percentile | Clips image intensities at the given lower quantil before further processing. |
    /// | Upper Quantile percentile | Clips image intensities at the given upper quantil before further processing. |
    /// | Probability Threshold | Probability value between 0 and 1 for pixels to be considered as nuclei. |
    /// | Use flow threshold | If on, objects that show a decomposition inconsistency will be discarded. |
    /// | Flow Threshold | Determines the allowed error in the flow decomposition. Higher values allow larger errors and may result in more objects being accepted. |
    /// | Minimum size filter active | If on, filters out all objects with a size value below 'Minimum size'. This size is biased! |
    /// | Minimum size | Filter for removing small objects below a given size. |
    /// | Perform plane wise | The segmentation is performed in 2D plane wise recommended) or in 3D (if available for networks). |
    /// | Connectivity | Object connectivity used for segmentation. |
    /// | Allow holes withing objects | If on holes (parts of background) surrounded by objects are segmentation as objects. If off these holes are assigned to the surrounding object. |
    /// | Enable smoothing of the network output | Apply Gaussian smoothing to the deep segmentation network's foreground likelihood output before running the composite threshold (probability threshold), which effectively ignores any flow thresholding. Smoothing smooths out unwanted noise but with the drawback of making width structures thinner. |
    /// | Object name pattern | Automatically created segmented objects will be called like this pattern. The entered text will be extended by '_' and increasing numbers. |
    ///
    /// #### Analysis settings
    ///
    /// Output values of this operation:
    ///
    /// | Name | Value |
    /// | --- | ----------- |
    /// | Nuclei - Cellpose (px) | Size of nuclei in pixels for 2D and 3D data. |
    /// | Nuclei - Cellpose (μm³) | Size of nuclei in μm³ for 3D data or μm² for 2D data, without considering the anisotropy. |
    /// </summary>
    [Obfuscation]
    public class CellposeSettings
    {
        /// <summary>
        /// Builds a new settings object with the stock defaults on every call. Connectivity is
        /// stored as its enum name through StringEnumConverter, so renaming a ConnectivityType
        /// member stops older saved settings from loading.
        /// </summary>
        public static CellposeSettings CreateDefault()
        {
            // Connectivity, AllowHoles and ObjectNamePattern are copied from the global analysis
            // preferences when this runs. Later changes to those preferences do not reach an
            // object that already exists.
            var preferences = AnalysisPreferences.Get();

            // ExpectedDiameter and Diameter both start at 30. With DiameterActive true, the fixed
            // diameter is used instead of a per-container estimate. FlowThreshold 0.4 only counts
            // while UseFlowThreshold is true. MinSize 20 is in pixels, not physical units, so how
            // many objects it removes depends on image resolution. The smoothing sigma comes from
            // the deep-learning preferences, not from AnalysisPreferences.
            return new CellposeSettings
            {
                ModelFilePath = null, // null means the pretrained model
                ExpectedDiameter = 30,
                DiameterActive = true,
                Diameter = 30,
                LowerQuantile = 0.01,
                UpperQuantile = 0.99,
                ProbabilityThreshold = 0.0,
                UseFlowThreshold = true,
                FlowThreshold = 0.4,
                MinSizeFilterActive = true,
                MinSize = new UnitSetting { Value = 20, Type = UnitType.Pixel },
                UseOptimizedBorderOverlap = true,
                PerformPlaneWise = true,
                Connectivity = preferences.Connectivity,
                AllowHoles = preferences.AllowHoles,
                SmoothNetworkOutput = true,
                SmoothNetworkOutputSigma = dl.DLPreferences.CellposeSmoothNetworkOutputSigma,
                ObjectNamePattern = preferences.ObjectNamePattern
            };
        }

        /// <summary>
        /// User should pick a folder containing model, local DNN model file path.
        /// </summary>
        public string ModelFilePath;

        /// <summary>
        /// Improve the prediction by overlapping tiles at their borders.
        /// </summary>
        public bool UseOptimizedBorderOverlap;

        /// <summary>
        /// Expected diameter of the objects.
        /// </summary>
        public int ExpectedDiameter;

        /// <summary>
        /// If active, images are rescaled according to the expected diameter.
        /// </summary>
        public bool DiameterActive;

        /// <summary>
        /// Number of the expected diameter.
        /// </summary>
        public double Diameter;

        /// <summary>
        /// Clips image intensities at the given lower quantil before further processing.
        /// </summary>
        public double LowerQuantile;

        /// <summary>
        /// Clips image intensities at the given upper quantil before further processing.
        /// </summary>
        public double UpperQuantile;

        /// <summary>
        /// Enables Cellpose's native flow threshold mask refinement. Enabled by default.
        /// </summary>
        public bool UseFlowThreshold { get; set; }

        /// <summary>
        /// Cellpose native flow threshold. If UseFlowThreshold is false this value is ignored and internally passed as 0.0 to disable the upstream flow gate.
        /// </summary>
        public double FlowThreshold;

        /// <summary>
        /// Probability value between 0 and 1 for pixels to be considered as nuclei.
        /// </summary>
        public double ProbabilityThreshold;

        /// <summary>
        /// Objects having a size below MinSize value will be filtered out.
        /// </summary>
        public bool MinSizeFilterActive;

        /// <summary>
        /// Filter for removing small objects below a given size.
        /// </summary>
        public UnitSetting MinSize;

        /// <summary>
        /// Segmentation is performed per image plane if value is set to true.
        /// </summary>
        public bool PerformPlaneWise;

        /// <summary>
        /// Connectivity defines the direct neighborhood of pixels considered as connected.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ConnectivityType Connectivity;

        /// <summary>
        /// If allowed, objects are allowed to surround holes.
        /// </summary>
        public bool AllowHoles;

        /// <summary>
        /// Pattern for the automatically generated nuclei objects.
        /// </summary>
        public string ObjectNamePattern;

        /// <summary>
        /// Default is on
        /// If on, uses the networks foreground likelihood output, applies a gaussian smooth,
        /// and subsequently uses the composite threshold (probability). Effectively, ignoring flow thresholding as well.
        ///
        /// Smoothing smooths out unwanted noise but comes with the drawback of making
        /// small structures thinner (might be beneficial in many circumstances though).
        /// </summary>
        public bool SmoothNetworkOutput;

        /// <summary>
        /// The width of the Gaussian used for smoothing.
        /// </summary>
        public double SmoothNetworkOutputSigma;
    }
}
