using calnera.analysis.classifier.operation.scikit;

namespace calnera.analysis.classifier;

/// <summary>
/// Input for the Layered Classifier predictProbability function.
/// </summary>
public class PredictProbabilityInput
{
    /// <summary>
    /// Features for all channels to be classified.
    /// </summary>
    public required FeatureMultiBuffer FeatureBuffer { get; init; }

    public required IMLComputationDevices ComputationDevices { get; init; }

    public int DegreeOfParallelism { get; init; }
}
