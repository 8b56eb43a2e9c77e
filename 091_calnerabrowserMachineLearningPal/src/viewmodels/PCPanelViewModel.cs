/*
 * Holds the state behind the machine-learning training panel: training name, dirty and can-train
 * flags, feature templates, classifier model, channel selection, classes, preview settings and
 * last training error, each raising change notifications for bindings. Commands are not
 * implemented here; they are read through the ICommandSite given to the constructor. Choosing a
 * feature template copies its feature set into the in-memory Classifier when one is set. Threshold
 * and smoothing drags are bracketed by Start/End calls that hold back notifications until the drag
 * ends. Any change to Classes refreshes the preview-class list and each class's removable flag.
 */
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.model;
using calnera.browser.MachineLearningPalette.model;
using calnera.browser.MachineLearningPalette.model.preview;
using calnera.browser.MachineLearningPalette.Resources;
using calnera.browser.util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.browser.MachineLearningPalette.viewmodels
{
    public class PCPanelViewModel : PropertyChangedModel
    {
        /// <summary>
        /// Set once in the constructor; each command property below reads through it on every
        /// access.
        /// </summary>
        private readonly ICommandSite m_site;
        public ICommandSite Site => m_site;

        public ICommand SimpleTrain => m_site.TrainCommand;

        public ICommand SendTrainingToPipeline => m_site.OpenInPipelineCommand;

        public ICommand OpenFeatureSelectionCommand => m_site.EditFeatureSetCommand;

        public ICommand RenameTrainingCommand => m_site.RenameTrainingCommand;

        public ICommand AddClassCommand => m_site.AddClassCommand;

        public ICommand RemoveClassCommand => m_site.RemoveClassCommand;

        // ------------------------------------------------------------------------
        // ---- Private Members ---------------------------------------------------
        // ------------------------------------------------------------------------
        private bool panelEnabled = true;
        private bool headerEnabled = true;
        private List<Vision.Wpf.Controls.Channel> channels = new List<Vision.Wpf.Controls.Channel>();
        /// <summary>
        /// Holds Channel.Id values rather than positions in channels; SelectedChannels filters
        /// channels by these ids.
        /// </summary>
        private List<int> selectedChannelIndices = new List<int>();
        private List<FeatureTemplate> featureTemplates = new List<FeatureTemplate>();
        ReversibleObservableCollection<ClassItemViewModel> classes = new ReversibleObservableCollection<ClassItemViewModel>();
        /// <summary>
        /// The same instance is the first entry of availablePreviewModes and is returned by
        /// PreviewModeOff. PreviewModeUI has no Equals override, so comparing a selection with
        /// PreviewModeOff works by reference.
        /// </summary>
        private PreviewModeUI previewModeOff = new PreviewModeUI() { Mode = PreviewMode.Off, DisplayName = ResourceStrings.ImageML_PreviewMode_Off };
        /// <summary>
        /// The order matters, because the constructor selects index 0, making RandomForest the
        /// default model.
        /// </summary>
        private ScikitModelUI[] availableClassifierModels = [
            new ScikitModelUI(){Model = MLSciKitModel.RandomForest, DisplayName = ResourceStrings.ImageML_ModelDisplayName_RandomForest},
            new ScikitModelUI(){Model = MLSciKitModel.HistogramBoosting, DisplayName = ResourceStrings.ImageML_ModelDisplayName_HistogramBoosting},
            new ScikitModelUI(){Model = MLSciKitModel.MLPC, DisplayName = ResourceStrings.ImageML_ModelDisplayName_MLPC},
            new ScikitModelUI(){Model = MLSciKitModel.PCA, DisplayName = ResourceStrings.ImageML_ModelDisplayName_PCA}
        ];
        /// <summary>
        /// Assigned at the end of the constructor, with previewModeOff as the first entry.
        /// </summary>
        PreviewModeUI[] availablePreviewModes;

        // ------------------------------------------------------------------------
        // ---- Public Properties -------------------------------------------------
        // ------------------------------------------------------------------------
        public bool AllowOnlyExport { get => allowOnlyExport; set { if (allowOnlyExport != value) { allowOnlyExport = value; OnPropertyChanged(); } } }

        private ModelTrainingResultError lastError;
        /// <summary>
        /// HasError and HasWarning are derived from this field, so they are notified together with
        /// it.
        /// </summary>
        public ModelTrainingResultError LastError
        {
            get => lastError;
            set
            {
                if (lastError != value)
                {
                    lastError = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(HasError));
                    OnPropertyChanged(nameof(HasWarning));
                }
            }
        }

        private string name;
        public string TrainingName { get => name; set { if (name != value) { name = value; OnPropertyChanged(); } } }

        private bool canTrain;
        public bool CanTrain { get => canTrain; set { if (canTrain != value) { canTrain = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsTrainedOrCanTrain)); } } }

        private bool isDirty;
        public bool IsDirty { get => isDirty; set { if (isDirty != value) { isDirty = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsTrainedOrCanTrain)); } } }

        /// <summary>
        /// False only when the training is dirty and can't be trained. For example, IsDirty true
        /// with CanTrain false gives false, while IsDirty false gives true whatever CanTrain is.
        /// </summary>
        public bool IsTrainedOrCanTrain => CanTrain || !IsDirty;

        /// <summary>
        /// Each read returns a new read-only wrapper over the list; SetFeatureTemplate raises this
        /// property's notification so bindings read it again.
        /// </summary>
        public ReadOnlyCollection<FeatureTemplate> FeatureTemplates => featureTemplates.AsReadOnly();

        private FeatureTemplate? selectedFeatureTemplate;
        private bool use3DFeatures;
        private bool allowOnlyExport;

        public FeatureTemplate? SelectedFeatureTemplate
        {
            get => selectedFeatureTemplate;
            set
            {
                // The body runs whenever the current template is null, even if value is also null;
                // otherwise the check relies on FeatureTemplate.Equals.
                if (selectedFeatureTemplate is null || !selectedFeatureTemplate.Equals(value))
                {
                    selectedFeatureTemplate = value;
                    if (selectedFeatureTemplate is not null)
                    {
                        Use3DFeatures = selectedFeatureTemplate.FeatureSet.Contains3DFeatures;
                        // The feature set is copied only when the hash codes differ. With
                        // Classifier null, the left side is null, so the condition holds but the
                        // ?. call below does nothing.
                        if (Classifier?.FeatureSet.GetHashCode() != selectedFeatureTemplate.FeatureSet.GetHashCode())
                        {
                            Classifier?.FeatureSet.Assign(selectedFeatureTemplate.FeatureSet);
                        }
                    }
                    OnPropertyChanged();
                }
            }
        }

        private ScikitModelUI? selectedClassifierModel;
        public ScikitModelUI? SelectedClassifierModel
        {
            get => selectedClassifierModel;
            set
            {
                if (selectedClassifierModel != value)
                {
                    selectedClassifierModel = value;
                    OnPropertyChanged();
                }
            }
        }

        public ReadOnlyCollection<ScikitModelUI> AvailableClassifierModels => availableClassifierModels.AsReadOnly();

        public List<Vision.Wpf.Controls.Channel> Channels
        {
            get => channels;
            set
            {
                // A new list is ignored when it has the same count and contains every current Id.
                // So the same ids in another order, or different channel objects with the same
                // ids, don't replace channels.
                if (channels.Count == value.Count &&
                    channels.TrueForAll((chan) => (value.Any((c) => c.Id == chan.Id)))) return;

                channels = value;
                // SelectedChannels is computed from channels, so it is notified too.
                // selectedChannelIndices is kept as is, and ids missing from the new list simply
                // drop out of SelectedChannels.
                OnPropertyChanged(nameof(SelectedChannels));
                OnPropertyChanged();
            }
        }

        public List<Vision.Wpf.Controls.Channel> SelectedChannels
        {
            get
            {
                // The result follows the order of channels, not the order of the selected ids.
                List<Vision.Wpf.Controls.Channel> selectedChannels = (from chan in channels
                                                                      where SelectedChannelIndices.Contains(chan.Id)
                                                                      select chan).ToList();
                // Falls back to the first channel when no id matches, so the result is empty only
                // when channels is empty. The fallback is not written back to
                // SelectedChannelIndices.
                if (selectedChannels.Count == 0 && channels.Count > 0)
                {
                    selectedChannels.Add(channels[0]);
                }
                return selectedChannels;
            }
            set
            {
                // Converts the chosen channels back to ids; entries of value that List.Contains
                // does not find in channels are dropped.
                SelectedChannelIndices = (from chan in channels
                                          where value.Contains(chan)
                                          select chan.Id).ToList();
            }
        }

        public List<int> SelectedChannelIndices
        {
            get => selectedChannelIndices;
            set
            {
                // A null value is ignored. Equal count with every current id present counts as
                // unchanged: for example, [1,2] to [2,1] raises nothing, while [1] to [2]
                // notifies.
                if (value != null)
                {
                    if (selectedChannelIndices.Count != value.Count ||
                        !selectedChannelIndices.TrueForAll((index) => value.Contains(index)))
                    {
                        // The caller's list is stored as is, not copied.
                        selectedChannelIndices = value;
                        OnPropertyChanged();
                        OnPropertyChanged(nameof(SelectedChannels));
                    }
                }
            }
        }

        public ReversibleObservableCollection<ClassItemViewModel> Classes => classes;
        ClassItemViewModel? selectedClass;
        public ClassItemViewModel? SelectedClass
        {
            get => selectedClass; set
            {
                // Also runs when the same class is set again but has lost IsSelected, so the flag
                // is reapplied. The previous class is cleared first, so this setter leaves at most
                // one class marked.
                if (selectedClass != value || (!(value is null) && !value.IsSelected))
                {
                    if (!(selectedClass is null))
                    {
                        selectedClass.IsSelected = false;
                    }
                    selectedClass = value; if (!(selectedClass is null))
                    {
                        selectedClass.IsSelected = true;
                    }
                    OnPropertyChanged();
                }
            }
        }

        public List<PreviewClassModel> PreviewClasses
        {
            get
            {
                // Each read builds new models, starting with a null entry whose Name is the "sync
                // with selected class" label.
                List<PreviewClassModel> previewClasses = new();
                previewClasses.Add(new PreviewClassModel(null));
                foreach (ClassItemViewModel class_ in Classes)
                {
                    previewClasses.Add(new PreviewClassModel(class_));
                }
                // Reading the list also resets SelectedPreviewClass to that new null entry, so an
                // earlier preview choice is lost whenever bindings refresh PreviewClasses, for
                // example after Classes changes.
                SelectedPreviewClass = previewClasses[0];
                return previewClasses;
            }
        }

        private PreviewClassModel? selectedPreviewClass;
        public PreviewClassModel? SelectedPreviewClass
        {
            get => selectedPreviewClass;
            set
            {
                if (selectedPreviewClass != value)
                {
                    selectedPreviewClass = value;
                    OnPropertyChanged();
                }
            }
        }
       

        public ReadOnlyCollection<PreviewModeUI> PreviewModes => availablePreviewModes.AsReadOnly();

        private PreviewModeUI? selectedPreviewMode;
        public PreviewModeUI? SelectedPreviewMode
        {
            get => selectedPreviewMode;
            set
            {
                if (selectedPreviewMode != value)
                {
                    selectedPreviewMode = value;
                    OnPropertyChanged();
                }
            }
        }

        public PreviewModeUI PreviewModeOff => previewModeOff;

        public bool HeaderEnabled { get => headerEnabled; set { if (headerEnabled != value) { headerEnabled = value; OnPropertyChanged(); } } }

        public bool PanelEnabled { get => panelEnabled; set { if (panelEnabled != value) { panelEnabled = value; OnPropertyChanged(); } } }

        public bool Use3DFeatures { get => use3DFeatures; set { if (use3DFeatures != value) { use3DFeatures = value; OnPropertyChanged(); } } }

        private double oldSmoothing;
        private bool smoothingSuppresUpdate;
        private double smoothing;
        public double Smoothing
        {
            get => smoothing;
            set
            {
                if (smoothing != value)
                {
                    smoothing = value;
                    // During a drag the value still changes but no notification is raised;
                    // EndDraggingSmoothing raises one if the value differs from its start.
                    if (!smoothingSuppresUpdate)
                    {
                        OnPropertyChanged();
                    }
                }
            }
        }

        private double oldThreshold;
        private bool thresholdSuppresUpdate;
        private double threshold;
        public double Threshold
        {
            get => threshold;
            set
            {
                if (threshold != value)
                {
                    threshold = value;
                    // Same rule as Smoothing: notifications are held back between
                    // StartDraggingThreshold and EndDraggingThreshold.
                    if (!thresholdSuppresUpdate)
                    {
                        OnPropertyChanged();
                    }
                }
            }
        }

        private double previewOpacity;
        public double PreviewOpacity { get => previewOpacity; set { if (previewOpacity != value) { previewOpacity = value; OnPropertyChanged(); } } }

        private bool toolIsActive;
        public bool ToolIsActive { get => toolIsActive; set { if (toolIsActive != value) { toolIsActive = value; OnPropertyChanged(); } } }

        /// <summary>
        /// NoError and Warning don't count as errors. Type Warning gives HasWarning true and
        /// HasError false; a null lastError gives false for both.
        /// </summary>
        public bool HasError => lastError is not null && lastError.Type != ClassifierTrainingErrorType.NoError && lastError.Type != ClassifierTrainingErrorType.Warning;

        public bool HasWarning => lastError is not null && lastError.Type == ClassifierTrainingErrorType.Warning;
        
        // In memory pipeline classifier
        private MLOnnxInMemoryClassifier? classifier;
        /// <summary>
        /// Null until assigned, and the setter notifies even when the same instance is assigned
        /// again. Assigning a classifier does not copy the selected template's feature set into it;
        /// that happens only when SelectedFeatureTemplate changes.
        /// </summary>
        public MLOnnxInMemoryClassifier Classifier
        {
            get => classifier;
            set
            {
                classifier = value;
                OnPropertyChanged();
            }
        }
        
        public PCPanelViewModel(ICommandSite commandSite)
        {
            m_site = commandSite;
            SelectedPreviewMode = PreviewModeOff;
            SelectedClassifierModel = availableClassifierModels[0];
            TrainingName = TrainingNaming.CreateUniqueName(new List<string>());
            IsDirty = true;
            // Written to the field directly, so no notification is raised for LastError, HasError
            // or HasWarning here.
            lastError = ModelTrainingResultError.NoError;
            PreviewOpacity = 0.5;
            thresholdSuppresUpdate = false;
            smoothingSuppresUpdate = false;
            featureTemplates = FeatureSetHelper.GetBuiltInFeatureTemplates().ToList();
            // Throws if there are no built-in templates. Classifier is still null at this point,
            // so only Use3DFeatures is taken from the template.
            SelectedFeatureTemplate = FeatureTemplates[0];
            // Subscribed while Classes is still empty, so the handler first runs on the first
            // later change.
            Classes.CollectionChanged += Classes_CollectionChanged;
            ToolIsActive = true;
            // PreviewModes returns null until this assignment.
            availablePreviewModes = [
                previewModeOff,
                new PreviewModeUI() { Mode = PreviewMode.Probability, DisplayName = ResourceStrings.ImageML_PreviewMode_Probability },
                new PreviewModeUI() { Mode = PreviewMode.Uncertainty, DisplayName = ResourceStrings.ImageML_PreviewMode_Uncertainty },
                new PreviewModeUI() { Mode = PreviewMode.Result, DisplayName = ResourceStrings.ImageML_PreviewMode_Result }];
        }
        /// <summary>
        /// Replaces the template with the same ID only when its feature set differs according to
        /// CheckFeatureSetEquality; unknown IDs and unchanged sets are ignored. If the selected
        /// template has the same Name, the new one goes through the SelectedFeatureTemplate setter,
        /// which applies it only when Equals reports a difference.
        /// </summary>
        public void SetFeatureTemplate(FeatureTemplate template)
        {
            int replacementIndex = featureTemplates.FindIndex(t => t.ID == template.ID);
            if (replacementIndex < 0) return;

            if (FeatureSetHelper.CheckFeatureSetEquality(FeatureTemplates[replacementIndex].FeatureSet, template.FeatureSet)) return;

            featureTemplates[replacementIndex] = template;

            if (SelectedFeatureTemplate != null && template.Name == SelectedFeatureTemplate.Name)
            {
                SelectedFeatureTemplate = template;
            }

            OnPropertyChanged(nameof(FeatureTemplates));
        }
        /// <summary>
        /// Must be paired with EndDraggingThreshold; records the starting value so the end can tell
        /// whether anything changed.
        /// </summary>
        public void StartDraggingThreshold()
        {
            thresholdSuppresUpdate = true;
            oldThreshold = threshold;
        }

        /// <summary>
        /// Raises one Threshold notification for the whole drag. For example, starting at 0.3 and
        /// dragging through 0.4 to 0.5 gives a single notification at 0.5, while a drag that
        /// returns to 0.3 gives none.
        /// </summary>
        public void EndDraggingThreshold()
        {
            thresholdSuppresUpdate = false;
            if (oldThreshold != threshold)
            {
                OnPropertyChanged(nameof(Threshold));
            }
        }

        public void StartDraggingSmoothing()
        {
            smoothingSuppresUpdate = true;
            oldSmoothing = smoothing;
        }

        /// <summary>
        /// Same as EndDraggingThreshold, but for Smoothing and its own saved start value.
        /// </summary>
        public void EndDraggingSmoothing()
        {
            smoothingSuppresUpdate = false;
            if (oldSmoothing != smoothing)
            {
                OnPropertyChanged(nameof(Smoothing));
            }
        }

        /// <summary>
        /// Runs on any change to Classes. A class is removable only when there are more than two
        /// classes and it is not the background class. For example, with 3 classes each
        /// non-background class gets CanRemove true, and dropping to 2 sets every flag to false.
        /// </summary>
        void Classes_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(PreviewClasses));
            bool deletionAllowed = Classes.Count > 2;
            foreach (ClassItemViewModel class_ in Classes)
            {
                class_.CanRemove = deletionAllowed && !class_.IsBackground;
            }
        }
    }

    /// <summary>
    /// Wraps one class for the preview picker; a null class stands for the entry that follows the
    /// selected class.
    /// </summary>
    public class PreviewClassModel : PropertyChangedModel
    {
        public PreviewClassModel(ClassItemViewModel? classToPreview)
        {
            ClassToPreview = classToPreview;
        }

        private ClassItemViewModel? classToPreview;
        public ClassItemViewModel? ClassToPreview { get => classToPreview; set { if (classToPreview != value) { classToPreview = value; OnPropertyChanged(); OnPropertyChanged(nameof(Name)); } } }

        /// <summary>
        /// Name is notified when ClassToPreview changes, but a rename of the wrapped class itself
        /// is not passed on from here.
        /// </summary>
        public string Name => classToPreview is null ? ResourceStrings.ImageML_PreviewPart_SyncWithSelectedClassLabel : ClassToPreview.Name;
    }

    /// <summary>
    /// Pairs a preview mode with its display text. It has no Equals override, so instances compare
    /// by reference.
    /// </summary>
    public class PreviewModeUI()
    {
        public PreviewMode Mode { get; init; }
        public required string DisplayName { get; init; }
    }

    /// <summary>
    /// Pairs a scikit model with its display text; like PreviewModeUI, instances compare by
    /// reference.
    /// </summary>
    public class ScikitModelUI()
    {
        public MLSciKitModel Model { get; init; }
        public required string DisplayName { get; init; }
    }
}
