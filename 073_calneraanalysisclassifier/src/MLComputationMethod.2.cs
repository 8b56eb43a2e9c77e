using calnera.ipl;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.core;



namespace calnera.analysis.classifier
{
    //IMPORTANT: It is REALLY important that the order is kept identical to:
    //- ImageViewer/Preferences/PreferenceMachineLearning.xaml
    //- analysis_operations/ClassifierCS/DLL/MLInferenceComputationDevices.cs
    public enum MLComputationMethod { CUDA, ISPC, VIGRA}

}
