namespace calnera.analysis.preview
{
    
    /// <summary>
    /// This must be returned as an additional information object from these operations:
    /// Background Subtraction
    /// Deconvolution
    /// Gaussian Combination Thresholding
    /// Local Contrast Enhancement
    /// Shading Correction
    /// Simple Thresholding
    /// Dummy/Test operation with only thresholded preview layer.
    /// </summary>
    public class ThresholdInformation
    {
        /// <summary>
        /// The infinite defaults mean no bound, so every value lies between them unless a limit is
        /// set.
        /// </summary>
        public float LowerThreshold = float.NegativeInfinity;

        public float UpperThreshold = float.PositiveInfinity;
    }
}
