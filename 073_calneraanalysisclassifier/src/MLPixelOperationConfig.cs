using calnera.analysis.classifier.classifier.model;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.machinelearning.core;
using Microsoft.ML.OnnxRuntime;
using System.IO;
using System.Linq;

namespace calnera.analysis.classifier
{
    /// <summary>
    /// Settings used at prediction time; built either from a trainer config or from a stored ONNX
    /// model file, so a trained model can be applied without the trainer.
    /// </summary>
    public class MLPixelOperationConfig : IMLPixelConfig, IConfiguration
    {
        /// <summary>
        /// Suffix for the training sidecar folder (<document name without
        /// extension>.trainings) that lives next to the document on disk.
        /// </summary>
        private const string MLTrainingFolderSuffix = ".trainings";

        #region Public properties

        /// <summary>
        /// Zoom applied to the feature image before the classifier predicts.
        /// </summary>
        public double FeatureZoom { get; set; } = 1.0;

        #endregion

        #region Construction / creators

        internal MLPixelOperationConfig()
        {
        }

        public static MLPixelOperationConfig FromTrainerConfig(MLPixelTrainerConfig trainerConfig, calnera.browser.Document document = null)
        {
            // Arrays such as ChannelInfos and PixelSizes are assigned by reference, so later
            // changes to the trainer's arrays show through in this config.
            MLPixelOperationConfig config = new MLPixelOperationConfig()
            {
                Name = trainerConfig.Name,

                ChannelInfos = trainerConfig.ChannelInfos,
                ImageSetChannels = trainerConfig.ImageSetChannels,
                Filename = trainerConfig.Filename,
                FeatureZoom = trainerConfig.FeatureZoom,
                PixelSizes = trainerConfig.PixelSizes,
                PixelType = trainerConfig.PixelType,
                SelectedFeatureSetId = trainerConfig.SelectedFeatureSetId,
                ClassifierModel = trainerConfig.ClassifierModel,

                SegmentationThreshold = trainerConfig.SegmentationThreshold,
                SmoothingSigma = trainerConfig.SmoothingSigma,
            };

            // Without a document there is no place for a sidecar file, so Classifier stays null
            // and IsTrained reports false.
            if (document != null)
            {
                // When the trainer config carries an in-memory classifier,
                // write its ONNX bytes to a sidecar file next to the document
                // and point the produced config at it.
                if (trainerConfig.Classifier is MLOnnxInMemoryClassifier inMemory)
                {
                    // Only an in-memory classifier is promoted; any other classifier type on the
                    // trainer is not carried over to this config.
                    config.SetClassifierFromInMemory(inMemory, document);
                }
            }

            return config;
        }

        /// <summary>
        /// Creates a <see cref="MLPixelOperationConfig"/> from a ML features
        /// file on disk.
        ///
        /// Returns <c>null</c> when no file path is given or the ONNX session
        /// lacks usable settings or a classifier feature set.
        /// </summary>
        public static MLPixelOperationConfig FromFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return null;

            // The session is disposed once the settings are read, so the returned config keeps no
            // open handle on the model file.
            using (var session = new InferenceSession(filePath))
            {
                var settings = MLPixelOperationConfigSettings.CreateFromOnnxSession(session);
                // A model without a classifier feature set cannot rebuild the features it was
                // trained on, so it is rejected rather than half-loaded.
                if (settings == null || settings.ClassifierFeatureSet == null)
                    return null;

                return settings.ToConfig(filePath);
            }
        }
        #endregion

        #region IMLPixelConfig

        public required string Name { get; set; }

        public required MLChannelInfo[] ChannelInfos { get; set; }

        public required int ImageSetChannels { get; set; }

        public required string Filename { get; set; }

        public required double[] PixelSizes { get; set; }

        public required PixelType PixelType { get; set; }

        public required string SelectedFeatureSetId { get; set; }

        /// <summary>
        /// The ONNX-backed classifier. <see cref="MLOnnxBaseClassifier.IsTrained"/>
        /// reflects train state.
        /// </summary>
        public MLOnnxBaseClassifier Classifier { get; set; }

        public required MLSciKitModel ClassifierModel { get; set; }

        public float SmoothingSigma { get; set; }

        public float SegmentationThreshold { get; set; }

        public bool IsTrained => Classifier != null && Classifier.IsTrained;

        /// <summary>
        /// The cast yields null when Classes is not an IObjectClass array, in addition to when no
        /// classifier is set.
        /// </summary>
        public IObjectClass[] Classes => Classifier != null ? Classifier.Classes as IObjectClass[] : null;
        string IConfiguration.Name => Name;

        #endregion

        #region Helper methods

        /// <summary>
        /// The document must have a file path; a document never saved would give no usable location
        /// for the sidecar folder.
        /// </summary>
        private string GetFolderForTrainingsFromDocument(Document document)
        {
            string documentPath = document.getFilePath();

            // Build the training-data folder from the document name without its
            // extension and suffix it with <MLTrainingFolderSuffix>. For a
            // document "E:\Data\scan001.ext" the result is
            // "E:\Data\scan001.trainings".
            string directory = Path.GetDirectoryName(documentPath) ?? string.Empty;
            string folderName = Path.GetFileNameWithoutExtension(documentPath) + MLTrainingFolderSuffix;

            return Path.Combine(directory, folderName);
        }

        /// <summary>
        /// Promotes an in-trainer <see cref="MLOnnxInMemoryClassifier"/> into a
        /// <see cref="MLOnnxFileClassifier"/> by writing the .onnx bytes to a
        /// sidecar file and referencing the resulting path.
        ///
        /// The sidecar file is named after the classifier ID and placed in the
        /// <code>[document].trainings</code> folder; it is overwritten on every call.
        /// Without inference bytes no file is written and the model path stays null.
        /// </summary>
        private void SetClassifierFromInMemory(MLOnnxInMemoryClassifier classifier, Document document)
        {

            string onnxFilePath = null;
            if (classifier.InferenceFile != null)
            {
                string directory = GetFolderForTrainingsFromDocument(document);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // The file name is the classifier ID with no extension, so retraining under the
                // same ID overwrites the earlier model.
                onnxFilePath = Path.Combine(directory, classifier.ClassifierID.ToString());
                File.WriteAllBytes(onnxFilePath, classifier.InferenceFile);
            }

            // The new classifier is created even when no bytes were written; OnnxModel is then
            // null while classes and feature set are still carried over.
            Classifier = new MLOnnxFileClassifier(classifier.ChannelCount)
            {
                OnnxModel = onnxFilePath,
                Classes = classifier.Classes,
                FeatureSet = classifier.FeatureSet,
                ClassifierID = classifier.ClassifierID
            };
        }

        #endregion
    }
}
