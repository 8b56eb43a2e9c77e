/*
 * Builds the training data for a run on a fixed feature set. The constructor checks its arguments,
 * copies the object ids stored under each class name and locks the document. PrepareTrainingSet
 * then turns each object of each class, in every image whose channel count matches, into samples
 * through one device wrapper and one set of object-store commands. A size cap on samples times
 * values per sample, per-class empty checks and the final write of feature and label files follow.
 * Unlike AutoTrainClassifierJob, it removes no features before sampling.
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
    class TrainClassifierJob : AbstractTrainClassiferJob
    {
        private readonly Document m_document;
        private readonly ViewerContext m_viewerContext;
        /// <summary>
        /// Ids per class name, copied at construction into new lists; the training loop reads only
        /// these copies.
        /// </summary>
        private Dictionary<string, List<long>> m_objectIdsPerClass = new Dictionary<string, List<long>>();
        private readonly List<int> m_channels;
        private readonly int m_imageSetChannels;
        /// <summary>
        /// Public running total of samples across all classes, checked against the size cap;
        /// PrepareTrainingSet adds to it without resetting it.
        /// </summary>
        public int objectSize;

        /// <summary>
        /// Throws on a null image or viewer context and on fewer than two classes; the lock is
        /// taken last, so a constructor that throws has not taken it.
        /// </summary>
        public TrainClassifierJob(MLOnnxInMemoryClassifier classifier, MLSciKitModel model, ViewerContext viewerContext, IImage5D image, List<int> channels, int imageSetChannels) : base(classifier, model)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            StatusWarning = "";
            m_viewerContext = viewerContext ?? throw new ArgumentNullException("viewerContext");
            m_document = viewerContext.getDocument();
            m_channels = channels;
            objectSize = 0;
            m_imageSetChannels = imageSetChannels;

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

            AcquireDocumentLock(m_document, true);
        }

        /// <summary>
        /// Cancellation returns early without writing the files or calling Done; every exception is
        /// stored in KnownProblem and rethrown.
        /// </summary>
        protected override void PrepareTrainingSet(calnera.analysis.classifier.TrainingSet trainingSet, IProgressMonitor monitor)
        {

            if (monitor.IsCanceled)
            {
                return;
            }

            try
            {
                // Cap of 2^31 on the product of total samples and values per sample.
                const long MaxGPUFeatureBytes = 2147483648L;
                int featureCount = Classifier.FeatureSet.SampleCount * Classifier.FeatureSet.ChannelCount;

                var classes = Classifier.Classes;
                if (classes == null || classes.Length < 2)
                    throw new ArgumentException("Less than 2 classes!");

                Document document = m_viewerContext.getDocument();
                IImageContainer container = document.ImageContainer;

                int objectCountCap = 0;

                foreach (var ids in m_objectIdsPerClass.Values)
                {
                    if (ids != null)
                    {
                        objectCountCap += ids.Count;
                    }
                }

                // Total stored ids across all classes, given as the expected amount of work.
                monitor.BeginTask(objectCountCap); //better estimate for objectCount

                using (IplDeviceWrapper iplWrap = calnera.cudaManagement.CudaManagement.IplWrapperFactory.CreateIplDeviceWrapper(IplUtil.GetMachineLearningIPLOptions()))
                {
                    if (iplWrap == null) throw new Exception("Failed to create IplDeviceWrapper.");

                    using (IObjectStoreCommands commands = DocumentObjectStore.GetStore(m_document, false).CreateCommands())
                    {



                        // Each sample holds one value per feature sample and channel.
                        trainingSet.SampleSize = FeatureSet.SampleCount * FeatureSet.ChannelCount;

                        monitor.Task = MachineLearningPalette.Resources.ResourceStrings.ImageML_Task_GetObjects;


                        // Classes are gathered one at a time so an empty result can be reported
                        // per class.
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
                                // Images with another channel count are skipped entirely.
                                if (image.Bounds.SizeC != m_imageSetChannels) continue;
                                var trainingClass = classes[classIndex];
                                var idList = MachineLearningData.FilterIdListForImageSet(m_viewerContext, image, m_objectIdsPerClass[trainingClass.Name]);
                                monitor.Worked();
                                // Null means no ids in this image, so no storage is opened for it.
                                if (idList == null) continue;

                                VoxelStorage storage = StorageFactory.CreateReadonlyVoxelStorage(document, image);
                                try
                                {

                                    // m_channels holds positions into each image's channel list,
                                    // mapped here to channel identifiers.
                                    ChannelIdentifier[] channels = m_channels.Select(channel => storage.Extent.Channels[channel]).ToArray();

                                    foreach (var objectId in idList)
                                    {
                                        totalObjectCount++;

                                        try
                                        {
                                            // Returns the number of samples added or a negative
                                            // code: -1 one segment too large, -2 and -3 the image
                                            // data and feature result problems named in the
                                            // messages below, -4 too large overall.
                                            int count = trainingSet.Add(FeatureSet, storage, commands, channels.Select(ch => new ChannelIdentifierWithComponent(ch, null)).ToArray(), objectId, classIndex, iplWrap, out var warning);
                                            if (monitor.IsCanceled)
                                                return;
                                            monitor.Worked();

                                            if (count == -1)
                                            {
                                                throw new TrainingMessageBoxException("One of the segments of class is too large", "Training can not be completed because one of the segments of class " + Classifier.Classes[classIndex].Name + " is too large.");
                                            }
                                            else
                                            {
                                                // A -2 or -3 counts as zero samples and fails the
                                                // class only if the class ends with none.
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
                                                // Cast to long before multiplying so the product
                                                // does not overflow int; with 500 values per sample,
                                                // 4,000,000 samples so far plus 300,000 new gives
                                                // 2.15e9, over 2,147,483,648, and training stops.
                                                if (count == -4 || (long)(objectSize + count) * featureCount > MaxGPUFeatureBytes)
                                                {
                                                    throw new TrainingMessageBoxException("The current training process was canceled due to the training segments being too large. Please reduce the size and/or amount of the segments belonging to this training."
                                          , "The current training process was canceled due to the training segments being too large. Please reduce the size and/or amount of the segments belonging to this training.");
                                                }
                                                else
                                                {
                                                    // Per-object warnings are appended with no
                                                    // separator.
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
                                            // The size errors are thrown inside this try, so they
                                            // are rethrown here rather than wrapped below.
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
                                    // Closes the read-only storage without saving, also when an
                                    // object fails.
                                    const bool SaveData = false;
                                    storage.Close(new NullErrorHandler(), false, SaveData, new NullProgressMonitor());
                                }
                            }
                            // No ids for the class in any matching image; if ids existed but gave
                            // no samples, the image data message wins over the feature message,
                            // then a generic one follows.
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
                        
                        // Written only after every class yielded samples.
                        trainingSet.WriteFeaturesToFile(FeatureDataPath, LabelDataPath);


                    }
                    monitor.Done();
                }
            }
            catch (Exception e)
            {
                // Stores the failure for the base class before rethrowing; the early cancel
                // returns do not reach here.
                KnownProblem = e;
                throw;
            }

        }
    }
}
