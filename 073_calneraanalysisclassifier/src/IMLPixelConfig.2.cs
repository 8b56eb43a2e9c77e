using calnera.analysis.classifier.classifier.model;

namespace calnera.analysis.classifier
{
    /// <summary>
    /// Read-only view of the per-pixel inference settings: the classifier, smoothing and the
    /// threshold for the whole image.
    /// </summary>
    public interface IMLPixelConfig
    {
        /// <summary>
        /// ONNX-based classifier that this pixel configuration applies.
        /// </summary>
        MLOnnxBaseClassifier Classifier{ get; }

        
        /// <summary>
        /// Value to smooth if Sigma != 0
        /// Unit is pixel
        /// </summary>
        float SmoothingSigma { get; }

        /// <summary>
        /// A priori propability threshold to determine signal as not an outlier.
        /// The mean sum of classification leads to an propability for the image
        /// to be not just noise.
        /// If the value is below this threshold no objects shall be detected,
        /// hence noise.
        /// </summary>
        float SegmentationThreshold { get; }
    }
}
