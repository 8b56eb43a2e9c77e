/*
 * Prepares the training data for an automatic feature-selection run and supplies the rule that
 * decides which features to drop. The constructor copies the object ids stored under each
 * classifier class name, picks one of four deletion rules from the preferences and locks the
 * document. PrepareTrainingSet then drops features whose footprint is larger than a usable image.
 * It turns each object of each class into feature samples through one device wrapper and one set
 * of object-store commands, enforces a total size cap, and writes features and labels to
 * FeatureDataPath and LabelDataPath. The chosen rule is stored in EvaluateFeatureDeletion and
 * ranks features by their importance values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ipl.Interop;
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore.commands;
using calnera.objectstore;
using static analysisoperations.classifier.MachineLearningPreferencens;
using calnera.cudaManagement;
using DocumentStorageType = calnera.browser.image.DocumentStorageType;


namespace calnera.browser.MachineLearningPalette.model
{
    class AutoTrainClassifierJob : AbstractAutoTrainClassifierJob
    {
        /// <summary>
        /// Fraction of the largest importance below which the influence rules drop a feature: with
        /// a top value of 0.5 the threshold is 0.005.
        /// </summary>
        private const double MINIMUM_INFLUENCE = 0.01;
        private readonly Document m_document;
        private readonly ViewerContext m_viewerContext;
        /// <summary>
        /// Object ids per class name, copied at construction into new lists; two classes with the
        /// same name would share one entry, the later list replacing the earlier.
        /// </summary>
        private Dictionary<string, List<long>> m_objectIdsPerClass = new Dictionary<string, List<long>>();
        private readonly List<int> m_channels;
        private readonly int m_imageSetChannels;
        /// <summary>
        /// Running total of samples added over all classes, used for the size cap;
        /// PrepareTrainingSet adds to it without resetting it, so a second call starts from the
        /// previous total.
        /// </summary>
        private int objectSize;
        /// <summary>
        /// Upper bound on how many features the count rules keep, read once from the preferences.
        /// </summary>
        private int m_maxFeatureCount;

        /// <summary>
        /// Throws on a null viewer context or fewer than two classes; the channel list is stored as
        /// given and later used as positions into each image's channels.
        /// </summary>
        public AutoTrainClassifierJob(MLOnnxInMemoryClassifier classifier, MLSciKitModel model, ViewerContext viewerContext, List<int> channels, int imageSetChannels) : base(classifier, model)
        {
            StatusWarning = "";
            m_viewerContext = viewerContext ?? throw new ArgumentNullException("viewerContext");
            m_document = viewerContext.getDocument();
            m_channels = channels;
            objectSize = 0;
            m_imageSetChannels = imageSetChannels;

            m_maxFeatureCount = PreferenceMaxAutoFeatures;

            m_objectIdsPerClass = new Dictionary<string, List<long>>();
            var data = MachineLearningData.Get(m_viewerContext);
            var classes = Classifier.Classes;
            if (classes == null || classes.Length < 2)
                throw new ArgumentException("Less than 2 classes!");
            for (var classIndex = 0; classIndex < classes.Length; classIndex++)
            {
                var trainingClass = classes[classIndex];
                var objectIds = data.GetAllIdsForName(m_viewerContext, trainingClass.Name);
                m_objectIdsPerClass[trainingClass.Name] = new List<long>(objectIds);
            }

            // Two preferences choose the deletion rule: removing features with no influence adds
            // the 1 percent threshold on top of the count limit, and optimizing for speed ranks by
            // the scaled importance instead of the raw one.
            if (PreferenceRemoveFeaturesWithNoInfluence)
            {
                if (PreferenceOptimizeAutoFeaturesForSpeed)
                {
                    EvaluateFeatureDeletion = MinimumInfluenceWithWeights;
                }
                else
                {
                    EvaluateFeatureDeletion = MinimumInfluenceBased;
                }
            }
            else
            {
                if (PreferenceOptimizeAutoFeaturesForSpeed)
                {
                    EvaluateFeatureDeletion = FeatureCountWithWeights;
                }
                else
                {
                    EvaluateFeatureDeletion = FeatureCountBased;
                }
            }

            // The lock is taken last, so a constructor that throws on the checks above has not
            // taken it.
            AcquireDocumentLock(m_document, true);
        }

        public override bool ReduceUntilExhaustion
        {
            get => false;
        }

        /// <summary>
        /// Fills the training set in three steps: trim features too large for the images, add
        /// samples for each class over every matching image, then write the feature and label
        /// files. Cancellation returns early at several points without writing files or calling
        /// Done.
        /// </summary>
        protected override void PrepareTrainingSet(calnera.analysis.classifier.TrainingSet trainingSet, IProgressMonitor monitor)
        {

            if (monitor.IsCanceled)
            {
                return;
            }

            try
            {
                // Cap of 2^31 on the product of the sample total and the values per sample.
                const long MaxGPUFeatureBytes = 2147483648L;
                // Read from the classifier's feature set before the trim below.
                int featureCount = Classifier.FeatureSet.SampleCount * Classifier.FeatureSet.ChannelCount;

                var classes = Classifier.Classes;
                if (classes == null || classes.Length < 2)
                    throw new ArgumentException("Less than 2 classes!");

                Document document = m_viewerContext.getDocument();
                IImageContainer container = document.ImageContainer;

                int objectCountCap = 0;

                foreach (var ids in m_objectIdsPerClass.Values)
                {
                    if(ids != null)
                    {
                        objectCountCap += ids.Count;
                    }
                }

                // Total of all stored ids across classes, given as the expected amount of work.
                monitor.BeginTask(objectCountCap); //better estimate for objectCount

                using (IplDeviceWrapper iplWrap = calnera.cudaManagement.CudaManagement.IplWrapperFactory.CreateIplDeviceWrapper(IplUtil.GetMachineLearningIPLOptions()))
                {
                    if (iplWrap == null) throw new Exception("Failed to create IplDeviceWrapper.");

                    using (IObjectStoreCommands commands = DocumentObjectStore.GetStore(m_document, DocumentStorageType.Objects).CreateCommands())
                    {
                        // cleanup feature set, e.g. sigma too small to get any signal
                        for (int imageIndex = 0; imageIndex < container.ImageCount; imageIndex++)
                        {
                            var image = container.GetImageAt(imageIndex);
                            if (monitor.IsCanceled) return;
                            // Only images whose channel count matches the image set take part,
                            // here and in the sampling loop below.
                            if (image.Bounds.SizeC != m_imageSetChannels) continue;
                            // An image takes part in the trim only if at least one class has
                            // objects in it, so images without training objects cannot remove
                            // features.
                            bool hasUsableObjects = false;
                            for (int classIndex = 0; classIndex < classes.Length; classIndex++)
                            {
                                var trainingClass = classes[classIndex];
                                var idList = MachineLearningData.FilterIdListForImageSet(m_viewerContext, image, m_objectIdsPerClass[trainingClass.Name]);
                                if (idList != null && idList.Count > 0)
                                {
                                    hasUsableObjects = true;
                                    break;
                                }
                            }
                            if (!hasUsableObjects) continue;

                            // The index advances only when the feature is kept, so after a removal
                            // the same position is read again. A removal applies everywhere: one
                            // small image drops the feature for all images.
                            for (int i = 0; i < FeatureSet.Count;)
                            {
                                var f = FeatureSet[i];
                                int maxImageSize = Math.Min(image.Bounds.SizeY, image.Bounds.SizeX);
                                // Feature footprint in pixels: if ScaleToMaxPixel gives 16 at zoom
                                // 1, this is 2*16/1+1 = 33, so an image of 30 by 40 (smaller side
                                // 30) drops the feature.
                                int featureDataSizeXY = (int)(2 * ClassifierFeature.ScaleToMaxPixel(f.Scale) / FeatureSet.FeatureZoom) + 1;
                                if (maxImageSize < featureDataSizeXY)
                                {
                                    FeatureSet.Remove(f.Descriptor.Identifier, f.Scale, f.Is3DFeature);
                                    // Removing from both sets keeps the job's and the classifier's
                                    // feature lists in step.
                                    Classifier.FeatureSet.Remove(f.Descriptor.Identifier, f.Scale, f.Is3DFeature);
                                }
                                else
                                {
                                    i++;
                                }
                            }
                        }

                        // Sample size is taken from the trimmed feature set.
                        trainingSet.SampleSize = FeatureSet.SampleCount * FeatureSet.ChannelCount;

                        monitor.Task = MachineLearningPalette.Resources.ResourceStrings.ImageML_Task_GetObjects;


                        // Each class is gathered on its own so an empty result can be reported per
                        // class.
                        for (int classIndex = 0; classIndex < classes.Length; classIndex++)
                        {
                            int objectCount = 0;
                            bool dataLoadIssue = false;
                            bool trainingDataIssue = false;
                            int totalObjectCount = 0;

                            for (int imageIndex = 0; imageIndex < container.ImageCount; imageIndex++)
                            {
                                var image = container.GetImageAt(imageIndex);
                                if (monitor.IsCanceled) return;
                                if (image.Bounds.SizeC != m_imageSetChannels) continue;
                                var trainingClass = classes[classIndex];
                                var idList = MachineLearningData.FilterIdListForImageSet(m_viewerContext, image, m_objectIdsPerClass[trainingClass.Name]);
                                monitor.Worked();
                                // A null list means no ids for this image; storage is opened only
                                // otherwise.
                                if (idList == null) continue;

                                VoxelStorage storage = StorageFactory.CreateReadonlyVoxelStorage(document, image);
                                try
                                {

                                    // m_channels holds positions into the image's channel list,
                                    // mapped here to channel identifiers.
                                    ChannelIdentifier[] channels = m_channels.Select(channel => storage.Extent.Channels[channel]).ToArray();

                                    foreach (var objectId in idList)
                                    {
                                        totalObjectCount++;

                                        try
                                        {
                                            // Add returns the number of samples added or a
                                            // negative code: -1 a segment too large, -2 and -3 the
                                            // image data and feature result problems named in the
                                            // messages below, -4 too large overall.
                                            int count = trainingSet.Add(FeatureSet, storage, commands, channels.Select(ch => new ChannelIdentifierWithComponent(ch, null)).ToArray(), objectId, classIndex, iplWrap, out var warning);
                                            if (monitor.IsCanceled)
                                                return;
                                            monitor.Worked();
                                            if (count == -1)
                                            {
                                                throw new TrainingMessageBoxException("One of the segments of class " + Classifier.Classes[classIndex].Name + " is too large", "Training can not be completed because one of the segments of class " + Classifier.Classes[classIndex].Name + " is too large.");
                                            }
                                            else
                                            {
                                                // Codes -2 and -3 count as zero samples and only set
                                                // a flag; they fail the class only if it ends with
                                                // no samples at all.
                                                if (count == -2)
                                                {
                                                    dataLoadIssue = true;
                                                    count = 0;
                                                }
                                                if (count == -3)
                                                {
                                                    trainingDataIssue = true;
                                                    count = 0;
                                                }
                                                // The sum is cast to long before multiplying so the
                                                // product cannot overflow int: with 1000 values per
                                                // sample, 2,000,000 samples so far plus 200,000 new
                                                // gives 2.2e9, over the cap, and training stops.
                                                if (count == -4 || (long)(objectSize + count) * featureCount > MaxGPUFeatureBytes)
                                                {
                                                    throw new TrainingMessageBoxException("The current training process was canceled due to the training segments being too large. Please reduce the size and/or amount of the segments belonging to this training."
                                          , "The current training process was canceled due to the training segments being too large. Please reduce the size and/or amount of the segments belonging to this training.");
                                                }
                                                else
                                                {
                                                    // Warnings from each object are joined into
                                                    // StatusWarning without a separator.
                                                    if (warning != "")
                                                    {
                                                        StatusWarning += warning;
                                                    }
                                                    objectSize += count;
                                                    objectCount += count;
                                                }
                                            }
                                        }
                                        catch (TrainingMessageBoxException)
                                        {
                                            // Both size errors above are thrown inside this try;
                                            // rethrowing here keeps them from being wrapped by the
                                            // general handler below.
                                            throw;
                                        }
                                        catch (Exception exc)
                                        {
                                            // Any other failure is wrapped with the class name,
                                            // keeping the original as inner exception.
                                            throw new ArgumentException("Updating Training Set for '" + trainingClass.Name + "' failed.", exc);
                                        }
                                    }
                                }
                                finally
                                {
                                    // The storage was opened read-only; it is closed without
                                    // saving whether the loop finished or threw.
                                    const bool SaveData = false;
                                    storage.Close(new NullErrorHandler(), false, SaveData, new NullProgressMonitor());
                                }
                            }
                            // No ids at all for this class across the matching images is a plain
                            // argument error; ids that gave no samples get the specific messages
                            // below, where the image data flag takes precedence over the feature
                            // flag.
                            if (totalObjectCount == 0)
                            {
                                throw new ArgumentException("Training could not be completed. No objects found for '" + classes[classIndex].Name + "'");
                            }
                            else if (objectCount == 0)
                            {
                                if (dataLoadIssue)
                                {
                                    throw new TrainingMessageBoxException("An error occured while loading image data for " + Classifier.Classes[classIndex].Name + "."
                                      , "Training failed because no Imagedata could be loaded for class " + Classifier.Classes[classIndex].Name + ". Some of the imagadata contains NaN (Not a Number) values which can not be used for training the Machine Learning. Please try to draw the objects in different parts of the image.");
                                }
                                if (trainingDataIssue)
                                {
                                    throw new TrainingMessageBoxException("An error occured while loading image data for " + Classifier.Classes[classIndex].Name + "."
                                      , "Training failed because no Imagedata could be loaded for class " + Classifier.Classes[classIndex].Name + ". Some feature computation results were NaN(Not a Number) values which can not be used for training the Machine Learning. Try drawing objects in a different part of the image.");
                                }
                                throw new TrainingMessageBoxException("An error occured while loading image data for " + Classifier.Classes[classIndex].Name + "."
                                      , "Training failed because no Imagedata could be loaded for class " + Classifier.Classes[classIndex].Name + ", maybe the objects for this class are drawn outside of the imagedata.");
                            }
                        }

                        // Reached only if every class produced samples.
                        trainingSet.WriteFeaturesToFile(FeatureDataPath, LabelDataPath);
                    }
                    monitor.Done();
                }
            }
            catch (Exception e)
            {
                // Stores the failure for the base class before rethrowing; the early cancel
                // returns do not pass through here.
                KnownProblem = e;
                throw;
            }

        }

        /// <summary>
        /// Returns true when at least m_maxFeatureCount other features rank ahead of the one at
        /// index. Ranking is by MaxGiniImportance descending, then smaller Scale, then larger
        /// FeatureGroup; all comparisons are strict, so the feature never counts itself. With a
        /// limit of 3 and values 0.5, 0.3, 0.3, 0.1, the 0.1 feature has three ahead and is
        /// deleted, while each 0.3 has at most two and is kept.
        /// </summary>
        private bool FeatureCountBased(List<FeatureGiniImportance> giniFeatures, int index)
        {
            double value = giniFeatures[index].MaxGiniImportance;
            int left = 0;

            foreach (var feat in giniFeatures)
            {
                if (feat.MaxGiniImportance > value ||
                    (feat.MaxGiniImportance == value && feat.Scale < giniFeatures[index].Scale) || 
                    (feat.MaxGiniImportance == value && feat.Scale == giniFeatures[index].Scale && feat.FeatureGroup > giniFeatures[index].FeatureGroup))
                {
                    left++;

                }
            }

            return left >= m_maxFeatureCount;
        }

        /// <summary>
        /// Same ranking and limit as FeatureCountBased, but on ScaledMaxGiniImportance.
        /// </summary>
        private bool FeatureCountWithWeights(List<FeatureGiniImportance> giniFeatures, int index)
        {
            double scaledValue = giniFeatures[index].ScaledMaxGiniImportance;
            int left = 0;

            foreach (var feat in giniFeatures)
            {
                double comparison = feat.ScaledMaxGiniImportance;
                if (comparison > scaledValue ||
                    (comparison == scaledValue && feat.Scale < giniFeatures[index].Scale) ||
                    (comparison == scaledValue && feat.Scale == giniFeatures[index].Scale && feat.FeatureGroup > giniFeatures[index].FeatureGroup))
                {
                    left++;
                }
            }

            return left >= m_maxFeatureCount;
        }

        /// <summary>
        /// Deletes what the count rule deletes, plus any feature below 1 percent of the largest
        /// MaxGiniImportance or exactly zero: with a top value of 0.5, a feature at 0.004 goes, one
        /// at 0.006 stays unless the count rule drops it.
        /// </summary>
        private bool MinimumInfluenceBased(List<FeatureGiniImportance> giniFeatures, int index)
        {
            if (FeatureCountBased(giniFeatures, index))
            {
                return true;
            }

            return (giniFeatures.Max(gini => gini.MaxGiniImportance) * MINIMUM_INFLUENCE > giniFeatures[index].MaxGiniImportance || 
                giniFeatures[index].MaxGiniImportance == 0);
        }

        /// <summary>
        /// Count rule on the scaled values, then the 1 percent test against the largest
        /// ScaledMaxGiniImportance; a feature whose MaxGiniImportance is zero is also deleted.
        /// </summary>
        private bool MinimumInfluenceWithWeights(List<FeatureGiniImportance> giniFeatures, int index)
        {
            if (FeatureCountWithWeights(giniFeatures, index))
            {
                return true;
            }

            return (giniFeatures.Max(gFeat => gFeat.ScaledMaxGiniImportance) * MINIMUM_INFLUENCE > giniFeatures[index].ScaledMaxGiniImportance || 
                giniFeatures[index].MaxGiniImportance == 0);
        }

    }
}
