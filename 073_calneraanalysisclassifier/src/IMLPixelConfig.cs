using calnera.analysis.classifier.classifier.model;


namespace calnera.analysis.classifier
{
    /// <summary>
    /// Interface for pixel wise ML classification
    /// </summary>
    public interface IMLPixelConfig
    {
        /// <summary>
        /// All three members are read-only here; implementations decide how they get their values.
        /// </summary>
        MLOnnxBaseClassifier Classifier { get; }
        float SmoothingSigma { get; }
        float SegmentationThreshold { get;}
    }
}
