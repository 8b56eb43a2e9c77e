using calnera.analysis.classifier.model;
using calnera.analysis.core;
using calnera.analysis.preview;

namespace calnera.analysis.classifier.operation.vigra;

/// <summary>
/// Operation using the Ilastik (vigra) machine learning framework
/// </summary>
public interface IIlastikImageMLOperation : ISimplePreviewOperation
{
    /// <summary>
    /// IlastikConfiguration
    /// Applies to the complete machine learning classification, do not change when you try to manage multiple classifications
    /// </summary>
    VigraConfiguration Configuration { set; get; }

    //Operation settings

    /// <summary>
    /// Channels selected (does not include brushed channel!) 
    /// </summary>
    InputId[] Channels { set; get; }

    /// <summary>
    /// Are there different data types / channel properties than during training
    /// </summary>
    bool AutoMatchingWarning { set; get; }

    /// <summary>
    /// Controls the automatic file check, as in IImageMLOperation. Unlike there, Configuration in
    /// this interface has a public setter.
    /// </summary>
    bool AutoLoadConfiguration { set; get;  }
}
