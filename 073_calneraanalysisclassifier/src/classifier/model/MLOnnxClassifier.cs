using calnera.machinelearning.core;
using System;
using System.Collections.Generic;

namespace calnera.analysis.classifier.classifier.model
{
    /// <summary>
    /// Shared state of ONNX classifiers: feature set, classes, channel count and optional feature
    /// importances.
    /// </summary>
    public abstract class MLOnnxBaseClassifier
    {
        /// <summary>
        /// Gets the unique id.
        /// </summary>
        public Guid ClassifierID { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Gets the uses features.
        /// </summary>
        public FeatureSet? FeatureSet { get; init; }

        /// <summary>
        /// Gets a value indicating whether this instance uses 3D features.
        /// </summary>
        public bool Uses3DFeatures => FeatureSet?.Contains3DFeatures ?? false;

        /// <summary>
        /// Gets the number of channels.
        /// </summary>
        public int ChannelCount { get; internal set; } = 0;

        /// <summary>
        /// Gets the classes.
        /// </summary>
        public MLTrainingClass[] Classes { get; set; } = new MLTrainingClass[0];

        /// <summary>
        /// Gets the number of features.
        /// </summary>
        public int FeatureCount => FeatureSet.SampleCount;

        /// <summary>
        /// Flat list in channel-major order: for each channel, for each feature, one value per
        /// feature sample.
        /// </summary>
        private List<double> featureImportances = [];

        // Can be used to deserialize the class because it is required by JsonSerializer
        protected MLOnnxBaseClassifier()
        {
        }

        public void SetFeatureImportances(List<double> featureImportances)
        {
            this.featureImportances = featureImportances;
        }

        /// <summary>
        /// Gets whether the classifier has been configured.
        /// </summary>
        public virtual bool IsTrained => false;

        /// <summary>
        /// Creates the training set.
        /// </summary>
        /// <returns></returns>
        public TrainingSet CreateTrainingSet()
        {
            int? sampleCount = FeatureSet?.SampleCount;
            int? channelCount = FeatureSet?.ChannelCount;
            // If FeatureSet is null the product is null, so the training set gets size 0.
            int? total = sampleCount * channelCount;
            return new TrainingSet(total.GetValueOrDefault());
        }

        /// <summary>
        /// Returns an empty list when no importances were set or there is no feature set.
        /// </summary>
        public List<FeatureGiniImportance> GetFeatureEvaluation()
        {
            List<FeatureGiniImportance> giniValues = new();
            if (featureImportances.Count == 0 || FeatureSet == null)
                return new List<FeatureGiniImportance>();
            // currentIndex walks featureImportances in the same channel, feature, sample order in
            // which they were stored.
            int currentIndex = 0;
            for(int c = 0; c < ChannelCount; c++)
            {
                for (int i = 0; i < FeatureSet.Count; i++)
                {
                    ClassifierFeature feature = FeatureSet[i];
                    // gini values for 'others' group return 0 when evaluated by scikit's evaluation method
                    // -> value ignored
                    if (feature.Descriptor.Group != ClassifierFeatureGroup.Others &&
                        featureImportances.Count >= i)
                    {
                        // Features in the Others group are skipped below by advancing currentIndex
                        // past their stored entries.
                        for (int j = 0; j < feature.SampleCount; j++)
                        {
                            FeatureGiniImportance.AddFeatureImportanceToList(giniValues, featureImportances[currentIndex], feature);
                            currentIndex++;
                        }
                    }
                    else if (feature.Descriptor.Group == ClassifierFeatureGroup.Others)
                    {
                        currentIndex += feature.SampleCount;
                    }
                }
            }
            return giniValues;
        }
    }

    /// <summary>
    /// Classifier whose model is referenced as a string. It counts as trained once OnnxModel is
    /// set.
    /// </summary>
    public class MLOnnxFileClassifier : MLOnnxBaseClassifier
    {
        public MLOnnxFileClassifier(int channelCount)
        {
            FeatureSet = new FeatureSet(channelCount);
            OnnxModel = null;
            ChannelCount = channelCount;
        }

        public string? OnnxModel { get; set; }

        public override bool IsTrained => OnnxModel != null;
    }

    /// <summary>
    /// Classifier whose ONNX model is held as bytes. It counts as trained once InferenceFile is
    /// set.
    /// </summary>
    public class MLOnnxInMemoryClassifier : MLOnnxBaseClassifier
    {
        public MLOnnxInMemoryClassifier(int channelCount)
        {
            FeatureSet = new FeatureSet(channelCount);
            InferenceFile = null;
            ChannelCount = channelCount;
        }

        public MLOnnxInMemoryClassifier(byte [] inferenceFile, int channelCount)
        {
            FeatureSet = new FeatureSet(channelCount);
            InferenceFile = inferenceFile;
            ChannelCount = channelCount;
        }

        #nullable disable
        public byte [] InferenceFile { get; set; }
        #nullable enable

        public override bool IsTrained => InferenceFile != null;
    }
}
