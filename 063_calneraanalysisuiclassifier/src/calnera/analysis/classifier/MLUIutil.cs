/*
 * Reads machine-learning trainings stored in a document's metadata for use in the UI.
 * GetAllValidImageMLTrainings keeps only trained image trainings and, when the operation's first
 * input is connected, only those whose pixel size can be adapted to the input.
 * CheckForNewerVersionInDocument uses that list and GetConfig, which parses a training's XML
 * metadata entry, to test whether the stored classifier differs from the one in a configuration.
 * GetPixelSizeAsText formats the input's and the training's pixel sizes for display.
 */
using calnera.analysis.classifier.classifier.design;
// using calnera.analysis.classifier.classifier.llkernel.generic;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.machinelearning.core;
using imagecore.metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using calnera.browser;

namespace calnera.analysis.classifier
{
    public static class MLUIutil
    {
        public static List<ImageTrainingBasicInfo> GetAllValidImageMLTrainings(MLMetaInfoHelper metaHelper, Operation operation)
        {
            var allTrainings = metaHelper.GetMetaInfos();
            var imageTrainings = new List<ImageTrainingBasicInfo>();
            // With a connected input, a training is kept only if its three-axis pixel size can be
            // adapted to the input's pixel size for the training's feature scale range and 2D/3D
            // mode; without one, every trained image training is kept.
            if (operation.InputPorts != null && operation.InputPorts[0].IsConnected)
            {
                foreach (var training in allTrainings)
                {
                    var imageTraining = training as ImageTrainingBasicInfo;
                    if (imageTraining != null && imageTraining.IsTrained &&
                        FeatureSet.FeatureSizeAdaptionPossibleEffectivePixelSize(
                            operation.InputPorts[0].Extent.PixelSize,
                            new PixelSize(imageTraining.PixelSize[0], imageTraining.PixelSize[1],
                                imageTraining.PixelSize[2]),
                            1,
                            imageTraining.Use3DFeatures,
                            imageTraining.FeatureMaxScale,
                            imageTraining.FeatureMinScale))
                    {
                        imageTrainings.Add(imageTraining);
                    }

                }
            }
            else
            {
                foreach (var training in allTrainings)
                {
                    var imageTraining = training as ImageTrainingBasicInfo;
                    if (imageTraining != null && imageTraining.IsTrained)
                    {
                        imageTrainings.Add(imageTraining);
                    }
                }
            }
            imageTrainings.Reverse(); //To display newer classifiers at the top
            return imageTrainings;
        }

        public static List<ITrainingBasicInfo> GetAllSavedTraining(MLMetaInfoHelper metaHelper)
        {
            var allTrainings = metaHelper.GetMetaInfos();
            return allTrainings;
        }

        public static MLPixelTrainerConfig GetConfig(Document document, long id)
        {
            using (var store = document.CreateMetadataStore())
            {
                // Only the value part of the entry is fetched, since that holds the training's
                // serialized XML.
                var trainingsEntry = store.GetMetadataById(id, imagecore.metadata.MetadataEntryParts.Value);
                // Any exception while loading or deserializing the XML is swallowed, and the
                // method returns null.
                try
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(trainingsEntry.StringValue);
                    var trainingsInfo = MachineLearningSerializer.LoadConfiguration(doc.DocumentElement);
                    return trainingsInfo;
                }
                catch
                {

                }

                return null;
            }
        }

        /// <summary>
        /// True when at least one saved training of any kind exists.
        /// </summary>
        public static bool ShowShowAll(List<ITrainingBasicInfo> allTrainings)
        {
            if (allTrainings.Count > 0)
                return true;
            return false;
        }

        public static bool CheckForNewerVersionInDocument(MLPixelOperationConfig oldConfiguration, MLMetaInfoHelper metaHelper, Operation operation)
        {
            if (oldConfiguration == null)
                return false;

            // Matches by training name, so only the first valid trained image training with that
            // name is considered.
            ImageTrainingBasicInfo image = GetAllValidImageMLTrainings(metaHelper, operation).FirstOrDefault(
                    t => t.TrainingName == oldConfiguration.Name);
            if (image == null)
            {
                return false;
            }

            // GetConfig can return null.
            var trainingsInfo = GetConfig(metaHelper.SourceDocument, image.MetadataId);
            if (trainingsInfo == null)
                return false;
            // Only in-memory ONNX classifiers are compared; any other classifier type is reported
            // as having no newer version.
            var machLearning = trainingsInfo.Classifier as MLOnnxInMemoryClassifier;
            if (machLearning == null)
                return false;
            var imageClassifier = machLearning;
            // A stored classifier id that differs from the configuration's is reported as a newer
            // version.
            if (imageClassifier.ClassifierID != oldConfiguration.Classifier.ClassifierID)
            {
                return true;
            }

            return false;
        }

        public static void GetPixelSizeAsText(out string currentPixelSizeText, out string originalPixelSizeText,
            MLPixelTrainerConfig config, Operation operation)
        {
            var originalPixelSize = config.Classifier.FeatureSet.PixelSizeUsed;
            var inputPort = operation.GetPrimaryInputPort();
            // The current size is the larger of X and Y, and also Z when the training uses 3D
            // features; for X=0.5, Y=0.8, Z=2 that gives 0.8 in 2D and 2 in 3D.
            var value = Math.Max(inputPort.Extent.PixelSize.X, inputPort.Extent.PixelSize.Y);
            if (config != null && config.Classifier != null && config.Classifier.FeatureSet.Contains3DFeatures)
            {
                value = Math.Max(value, inputPort.Extent.PixelSize.Z);
            }
            // Both sizes are rounded to 5 decimals before formatting, so tiny floating-point
            // differences do not appear in the text.
            originalPixelSize = Math.Round(originalPixelSize, 5);
            value = Math.Round(value, 5);
            MachineLearningSerializer.GetPixelSizesAsText(out currentPixelSizeText, out originalPixelSizeText, value, originalPixelSize);
        }
    }
}
