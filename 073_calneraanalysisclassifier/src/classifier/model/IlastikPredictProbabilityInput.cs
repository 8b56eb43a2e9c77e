using calnera.analysis.classifier.classifier.model;
using calnera.analysis.classifier.operation.scikit;
using calnera.ImageAbstraction;

namespace calnera.analysis.classifier.classifier.model
{
    /// <summary>
    /// Input for VigraClassifier.PredictProbabilities. DegreeOfParallelism is passed on to the
    /// interop unchanged.
    /// </summary>
    public class IlastikPredictProbabilityInput
    {
        /// <summary>
        /// gets execution engine properties.
        /// </summary>
        public required IMLComputationDevices ComputationDevices { get; init; }

        /// <summary>
        /// Gets the feature buffers that serve as an input source for the classifier to predict
        /// the probabilities.
        /// </summary>
        public required FeatureMultiBufferVigraWrapper FeatureBuffer { get; init; }

        /// <summary>
        /// Gets the degree of parallelism.
        /// </summary>
        public int DegreeOfParallelism { get; init; }
    }
}
