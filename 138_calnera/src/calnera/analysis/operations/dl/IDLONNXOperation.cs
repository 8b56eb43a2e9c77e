/*
 * Defines the settings shared by ONNX-backed operations: the model path and its metadata, the
 * normalization mode and bounds, the minimum tile overlap per axis (Z is nullable) and a value
 * range. It also declares methods that set the model info and clear cached extrema.
 */
using calnera.analysis.core;

namespace calnera.analysis.operations.dl
{
    public interface IDLONNXOperation : IDLOperation
    {
        string ModelFilePath { get; set; }
        DLNormalizationMode Normalization { get; set; }
        double MinNormalization { get; set; }
        double MaxNormalization { get; set; }
        bool UseProtoBuf { get; }
        bool CustomizeSettings { get; set; }
        int MinOverlapX { get; set; }
        int MinOverlapY { get; set; }
        int? MinOverlapZ { get; set; }
        double MinValue { get; set; }
        double MaxValue { get; set; }
        ModelMetaData ONNXModelMetadata { get; set; }
        void SetONNXModelInfo(string path, ModelMetaData metaData, bool resetCustomSettings, bool reconfigureOutputs);
        void CleanExtremaCache();
    }
}
