using calnera.analysis.classifier.operation.vigra;
using calnera.analysis.classifier.operation.scikit;
using calnera.analysis.core;
// using calnera.analysis.operation;
using calnera.analysis.preview;
using calnera.ipl;
// using calnera.machinelearning.core.model;
// using ImageCore;

namespace calnera.analysis.classifier.operation
{
    /// <summary>
    /// A preview operation based on image data.
    /// This interface let the outside access the results of this preview operation. 
    /// </summary>
    public interface IImageMLOperation : ISimplePreviewOperation
    {
        /// <summary>
        /// Direct access to the config.
        /// </summary>
        MLPixelOperationConfig Configuration { get; }

        /// <summary>
        /// Overrides the existing configuration with the values of the provided one.
        /// </summary>
        void ManuallySetClassifier(MLPixelOperationConfig config);

        /// <summary>
        /// Input channels the operation reads, given as an array; both the getter and the setter
        /// are public.
        /// </summary>
        InputId[] Channels { get; set; }

        /// <summary>
        /// Read-only name of the configuration in use, kept apart from Configuration itself.
        /// </summary>
        string ConfigName { get; }

        bool AutoMatchingWarning { get; set; }

        /// <summary>
        /// When true, a configuration is loaded automatically; AutoMatchingWarning controls whether
        /// a mismatch is reported.
        /// </summary>
        bool AutoLoadConfiguration { get; set; }
    }
}
