using calnera.analysis.core;
using calnera.analysis.preview;

namespace calnera.analysis.classifier.operation;

/// <summary>
/// Operation using the general classifier machine learning framework
/// </summary>
public interface IImageMLOperation : ISimplePreviewOperation
{

    /// <summary>
    /// Read-only here, so through this interface a configuration can only be supplied with
    /// ManuallySetClassifier. ConfigName likewise has no setter.
    /// </summary>
    MLPixelOperationConfig Configuration { get; }

    /// <summary>
    /// Provide the classifier, that was beforehand provided in BlockProcessingModuleService.SetParameter()
    /// </summary>
    /// <param name="config"></param>
    void ManuallySetClassifier(MLPixelOperationConfig config);

    /// <summary>
    /// Channels selected (does not include brushed channel!) 
    /// </summary>
    InputId[] Channels { set; get; }

    /// <summary>
    /// Name of the configuration (only used for RTPC for label and visualization 'probability filter' purpose)
    /// </summary>
    string ConfigName { get;}

    /// <summary>
    /// Are there different data types / channel properties than during training
    /// </summary>
    bool AutoMatchingWarning { set; get; }

    /// <summary>
    /// To avoid automatic file checking
    /// </summary>
    bool AutoLoadConfiguration { set; get;  }
}
