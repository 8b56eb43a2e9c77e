/*
 * Holds the editing state for one object classification training: the loaded training metadata,
 * the configuration created from it, the class list and the available bundles and feature sets.
 * LoadTraining must run first, because most properties read and write the configuration directly
 * and fail without one. Classes are edited in the Classes collection, and UpdateCurrentTraining
 * later copies their names and objects into the configuration before handing it to the training.
 * Any structural change (a new class, different features or bundles) clears IsTrained.
 */
using calnera.browser.util;
using calnera.machinelearning.core.oc;
using calnera.objectstore;
using System;
using System.Collections.Generic;
using System.Linq;
using Vision.Wpf.Controls;

namespace calnera.browser.objectclassification.model
{
    public class ObjectClassificationModel : PropertyChangedModel
    {
        private bool isValidating = false;
        private int selectedPreviewMode = 0;
        private OCMetadata currentTraining;
        private ObjectClassificationConfiguration currentConfiguration;
        /// <summary>
        /// Kept in most-recently-used order by MoveTrainingToFront. The constructor leaves it
        /// empty.
        /// </summary>
        private List<OCMetadata> trainings = new List<OCMetadata>();
        private List<FeatureSet> featureSets;
        private IEnumerable<FeatureSetBundle> bundles;
        /// <summary>
        /// The UI-side list of classes. The configuration's class list is rebuilt from it in
        /// UpdateConfigClasses.
        /// </summary>
        private ReversibleObservableCollection<ClassItemModel> classes = new ReversibleObservableCollection<ClassItemModel>();

        public List<OCMetadata> Trainings => trainings;
        public List<FeatureSet> FeatureSets => featureSets;
        public IEnumerable<FeatureSetBundle> Bundles => bundles;

        #region Properties
        public bool IsValidating
        {
            get { return isValidating; }
            set
            {
                if (value != isValidating)
                {
                    isValidating = value;
                    OnPropertyChanged("IsValidating");
                }
            }
        }

        public int SelectedPreviewMode
        {
            get { return selectedPreviewMode; }
            set
            {
                if (selectedPreviewMode != value)
                {
                    selectedPreviewMode = value;
                    OnPropertyChanged("SelectedPreviewMode");
                }
            }
        }

        public ObjectClassificationConfiguration CurrentConfiguration => currentConfiguration;

        public OCMetadata CurrentTraining => currentTraining;

        /// <summary>
        /// Title and the properties below forward to currentConfiguration and raise a notification
        /// only when the value actually changes. They assume LoadTraining has produced a
        /// configuration.
        /// </summary>
        public string Title
        {
            get => currentConfiguration.Name;
            set
            {
                if (currentConfiguration.Name != value)
                {
                    currentConfiguration.Name = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public bool IsTrained
        {
            get => currentConfiguration.IsTrained;
            set
            {
                if (currentConfiguration.IsTrained != value)
                {
                    currentConfiguration.IsTrained = value;
                    OnPropertyChanged("IsTrained");
                }
            }
        }

        public string FailureProbability
        {
            get => currentConfiguration.FailureProbability;
            set
            {
                if (currentConfiguration.FailureProbability != value)
                {
                    currentConfiguration.FailureProbability = value;
                    OnPropertyChanged("FailureProbability");
                }
            }
        }

        public int ChannelCount
        {
            get => currentConfiguration.ChannelCount;
            set
            {
                if (value != currentConfiguration.ChannelCount)
                {
                    currentConfiguration.ChannelCount = value;
                    OnPropertyChanged("ChannelCount");
                }
            }
        }

        /// <summary>
        /// The getter returns null while no configuration is loaded. The setter, like the other
        /// properties, requires one.
        /// </summary>
        public FeatureSetBundle CurrentBundle
        {
            get => currentConfiguration?.Bundle;
            set
            {
                if (currentConfiguration.Bundle != value)
                {
                    currentConfiguration.Bundle = value;
                    OnPropertyChanged("CurrentBundle");
                }
            }
        }

        public IObjectClassification ObjectClassification => currentConfiguration.ObjectClassification;

        /// <summary>
        /// Throws if no training has been loaded, because currentTraining is still null.
        /// </summary>
        public long CurrentTrainingId => currentTraining.Id;

        public ReversibleObservableCollection<ClassItemModel> Classes
        {
            get => classes;
            set
            {
                if (classes != value)
                {
                    classes = value;
                    OnPropertyChanged("Classes");
                }
            }
        }
        #endregion

        public ObjectClassificationModel(IEnumerable<FeatureSetBundle> bundles, List<FeatureSet> featureSets)
        {
            this.featureSets = featureSets;
            this.bundles = bundles;
        }

        public bool IsTrainable
        {
            get
            {
                // Starts as null without a bundle, false for a bundle with no features, and true
                // otherwise. Each class that is not trainable then forces the result to false.
                bool? isTrainable = CurrentBundle?.Features.Any();
                foreach (var item in classes)
                {
                    isTrainable = item.IsTrainable ? isTrainable : false;
                }

                // With no bundle, a class that is not trainable turns the null into false;
                // otherwise the null is reported as false. An empty class list leaves the bundle's
                // answer unchanged.
                return isTrainable ?? false;
            }
        }

        /// <summary>
        /// Loads the specified training and initializes the configuration settings.
        /// </summary>
        public void LoadTraining(OCMetadata metadata)
        {
            // Every exception, including those thrown here, is caught and logged, so callers never
            // see a failure. With null metadata nothing changes. If CreateConfiguration returns
            // null, currentTraining has already been replaced and currentConfiguration is left
            // null.
            try
            {
                if (metadata == null)
                {
                    throw new ArgumentNullException(nameof(metadata), "Training metadata cannot be null.");
                }

                currentTraining = metadata;

                currentConfiguration = metadata.CreateConfiguration();

                if (currentConfiguration == null)
                {
                    throw new InvalidOperationException("Failed to create configuration from metadata.");
                }

                // Returning here skips the notifications at the end, so bound values are not
                // refreshed for a configuration that has no bundle.
                if (CurrentBundle == null)
                {
                    Microsoft.Extensions.Logging.Log4NetCompatibility.Error(Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(ObjectClassificationModel)), "CurrentBundle is null after loading training configuration.");
                    return;
                }

                // Two fixed bundle ids get special handling. For the first, the loaded bundle's
                // name and feature sets are copied onto the last entry of Bundles and listeners of
                // Bundles are notified. For the second, the matching entry in Bundles receives the
                // loaded feature sets; First throws if no entry matches, and the catch below logs
                // that.
                if (CurrentBundle.Id == Guid.Parse("59bcf9b7-e68d-4b9d-9957-adb6777328bb"))
                {
                    Bundles.Last().Name = CurrentBundle.Name;
                    Bundles.Last().FeatureSets = CurrentBundle.FeatureSets;
                    OnPropertyChanged("Bundles");
                }
                else if (CurrentBundle.Id == Guid.Parse("c6d4b0ac-fc2c-4309-bdcf-19614f4003bc"))
                {
                    Bundles.First(b => b.Id == CurrentBundle.Id).FeatureSets = CurrentBundle.FeatureSets;
                }

                OnPropertyChanged("Title");
                OnPropertyChanged("IsTrained");
                OnPropertyChanged("FailureProbability");
                OnPropertyChanged("CurrentBundle");
            }
            catch (Exception ex)
            {
                Microsoft.Extensions.Logging.Log4NetCompatibility.Error(Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(ObjectClassificationModel)), "Error in LoadTraining: " + ex.Message, ex);
            }
        }

        public void AddClass()
        {
            // Adding a class changes what would be trained, so the trained flag is cleared before
            // the list grows.
            IsTrained = false;
            Classes.Add(CreateNewClass());
        }

        private ClassItemModel CreateNewClass()
        {
            // Picks the lowest free number. Example: with "Class 1" and "Class 3" present, "Class
            // 1" is taken, so the number moves to 2, and "Class 2" is free.
            int classNumber = 1;
            string className = $"Class {classNumber}";

            while (Classes.Where(c => c.Name == className).Count() > 0)
            {
                classNumber++;
                className = $"Class {classNumber}";
            }


            // The color is chosen from the classes present before this one is added. The new
            // ObjectClass goes into the configuration's list immediately, while AddClass puts the
            // returned model into Classes.
            ObjectClass newClass = new ObjectClass(Guid.NewGuid(), className, GetClassColor(Classes));
            currentConfiguration.ObjectClassificationClasses.Add(newClass);
            var classModel = new ClassItemModel(newClass) { IsTrainable = true };
            return classModel;
        }

        /// <summary>
        /// Returns the first palette color not already used by a class. Example: if palette colors
        /// 0 and 2 are in use, color 1 is returned. If every palette color is used, the color at
        /// the index equal to the class count is returned. A null sequence gives color 0.
        /// </summary>
        private static int GetClassColor(IEnumerable<ClassItemModel> classes)
        {
            if (classes != null)
            {
                var colorConverted = new List<int>();
                foreach (var c in classes)
                    colorConverted.Add(c.Color.ConvertToInteger());
                for (int c = 0; c < ClassificationColors.ColorCount; c++)
                {
                    var newColor = ClassificationColors.GetColor(c);
                    if (!colorConverted.Exists(existingColor => existingColor == newColor))
                        return newColor;
                }
                return ClassificationColors.GetColor(classes.Count());
            }
            return ClassificationColors.GetColor(0);
        }

        /// <summary>
        /// Remove does nothing for a training not in the list, so such a training is simply
        /// inserted at the front.
        /// </summary>
        public void MoveTrainingToFront(OCMetadata training)
        {
            trainings.Remove(training);
            trainings.Insert(0, training);
        }

        /// <summary>
        /// The class leaves only the UI list. Its ObjectClass stays in the configuration until
        /// UpdateConfigClasses rebuilds that list from Classes.
        /// </summary>
        public void RemoveClass(ClassItemModel removedClass)
        {
            Classes.Remove(removedClass);
            OnPropertyChanged("Classes");
        }

        public void UpdateCustomFeatureSet(objectstore.features.FeatureValueReference[] newFeatures)
        {
            // Only the bundle's first feature set is rewritten. First throws if the bundle has
            // none. Each new reference is resolved to its descriptor through the feature registry,
            // and its value index is kept.
            var fs = CurrentBundle.FeatureSets.First();
            fs.Features.Clear();

            foreach (var feature in newFeatures)
            {
                var featureDescriptor = objectstore.features.FeatureRegistry.Instance.GetFeatureDescriptor(feature.FeatureId);
                var mlFeature = new Feature()
                {
                    FeatureDescriptor = featureDescriptor,
                    ValueIndex = feature.ValueIndex,
                };
                fs.Features.Add(mlFeature);
            }

            IsTrained = false;
        }

        public void UpdateBundles()
        {
            // Changing bundles invalidates any trained state, and listeners of Bundles are told to
            // reread the list.
            IsTrained = false;
            OnPropertyChanged("Bundles");
        }

        //Copies all Data from the model into the configuration and updates the training
        public void UpdateCurrentTraining(string imagesetName, int channelCount)
        {
            // The configuration must be brought up to date before it is passed to the training,
            // otherwise the training would receive stale classes and settings.
            UpdateCurrentConfiguration(imagesetName, channelCount);
            currentTraining.UpdateTraining(currentConfiguration);
        }

        private void UpdateCurrentConfiguration(string imagesetName, int channelCount)
        {
            currentConfiguration.ImageSet = imagesetName;
            UpdateConfigClasses();

            // The channel count is stored only when the bundle contains a channel feature.
            // Otherwise the configuration keeps its previous count. The field is written directly,
            // so no ChannelCount notification is raised.
            bool hasChannelFeature = CurrentBundle.Features
                                    .Select(f => f.FeatureDescriptor)
                                    .Where(fd => fd is objectstore.features.IChannelFeatureDescriptor<objectstore.features.IFeature>)
                                    .Any();

            if (hasChannelFeature)
                currentConfiguration.ChannelCount = channelCount;
        }

        /// <summary>
        /// The configuration's class list is rebuilt in the order of Classes. A UI class with no
        /// matching ObjectClass is skipped, and a configuration class with no UI class is dropped.
        /// </summary>
        private void UpdateConfigClasses()
        {
            List<ObjectClass> objectClasses = new List<ObjectClass>();

            foreach (var classModel in Classes)
            {
                ObjectClass currentClass = currentConfiguration.ObjectClassificationClasses
                                            .Where(c => c.Id == classModel.Id)
                                            .FirstOrDefault();
                if (currentClass != null)
                {
                    currentClass.Name = classModel.Name;
                    currentClass.Objects = ConvertObjectModels(classModel.Objects);
                    objectClasses.Add(currentClass);

                }
            }

            currentConfiguration.ObjectClassificationClasses = objectClasses;
        }

        /// <summary>
        /// Groups object ids by image set name. Example: objects (A,1), (B,2), (A,3) give {A: [1,
        /// 3], B: [2]}.
        /// </summary>
        private Dictionary<string, List<long>> ConvertObjectModels(IEnumerable<ObjectItemModel> objectModels)
        {
            Dictionary<string, List<long>> dict = new Dictionary<string, List<long>>();

            foreach (var model in objectModels)
            {
                if (dict.TryGetValue(model.ImagesetName, out var objects))
                {
                    objects.Add(model.Id);
                }
                else
                {
                    dict[model.ImagesetName] = new List<long>() { model.Id };
                }
            }

            return dict;
        }
    }
}
