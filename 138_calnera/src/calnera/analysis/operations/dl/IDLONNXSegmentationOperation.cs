/*
 * Adds a labeling threshold and a threshold method to the ONNX operation contract.
 */
namespace calnera.analysis.operations.dl
{
    public interface IDLONNXSegmentationOperation : IDLONNXOperation
    {
        double LabelingThreshold { get; set; }
        SemanticThresholdMethod LabelingMethod { get; set; }
    }
}
