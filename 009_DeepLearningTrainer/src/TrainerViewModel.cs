/*
 * Holds the bindable state of one deep-learning training and derives from it whether training,
 * model runs and cloud upload are allowed. That state covers identity, training classes, selected
 * channels, imagesets, model and checkpoint paths, and the chosen training option. Each setter
 * raises change notifications only when the value actually differs. Those guards also stop the
 * mutual updates among IsSemanticSegmentation, IsLocalTraining and TrainingOption from looping.
 * The site object receives validation requests, save requests and reset confirmations, while the
 * validation and authentication view models feed back into CanTrain and CanUploadToCloud. Per-item
 * handlers watch the class items and are rewired whenever the Classes collection or its contents
 * change.
 */
using calnera.browser;
// using calnera.browser.Document;
// using calnera.browser.Document.TrainingData.RegionProvider;
using calnera.browser.util;
// using calnera.commands.api;
// using calnera.commands.implementations.Segmentation;
using calnera.ImageAbstraction;
// using calnera.objectstore.DL;
using AITrainings;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Windows.Media;
using Vision.Wpf.Controls;

namespace DeepLearningTrainer
{
    internal class TrainerViewModel : PropertyChangedModel
    {
        private string m_title = string.Empty;
        private Guid m_guid = Guid.Empty;
        private string m_description = string.Empty;

        private bool m_isRunning = false;
        private bool m_isViewerPreviewAware = false;
        private bool m_drawToolActive = false;
        private bool m_drawToolPossible = false;
        /// <summary>
        /// Nesting counter: while it is above zero, OnClassItem_PropertyChanged ignores item
        /// events, so IsActive flags flipped inside the ActiveClass setter are not fed back into
        /// ActiveClass.
        /// </summary>
        private int m_suspendActiveClass = 0;
        private IImage5D m_currentImage = null;
        private TrainerImagesetItem m_primaryImage = null;
        private ReversibleObservableCollection<TrainerClassViewModel> m_classes = null;
        private TrainerClassViewModel m_activeClass = null;

        private List<Channel> m_channels = new List<Channel>();
        private List<Channel> m_selectedChannels = new List<Channel>();

        private readonly ITrainerViewModelSite m_site = null;
        private string m_modelPath = null;
        private string m_checkpointPath = null;
        private float? m_checkpointIoU = null;
        private string m_trainingFolder = null;

        private bool m_canTrain = false;

        private bool m_isDrawingTipOpen = false;
        private bool m_dontShowAgainDrawingTip = false;

        private string m_imageSetInfo = "";
        private string m_imageSetInfoTooltip = "";
        private bool m_useAllPlanesWithAnyObject = false;
        private PixelType m_pixelType;
        private bool m_notificationsHaveChanged = false;
        private string m_version;
        private bool m_isCompatible = true;
        private bool m_isLocalTraining = false;
        private bool m_showInfo;
        private bool m_canUploadToCloud;
        /// <summary>
        /// Starts as SemanticLocal; the constructor pushes this value into the semantic and local
        /// flags.
        /// </summary>
        private DLTrainingOption m_trainingOption = DLTrainingOption.SemanticLocal;
        private bool m_hasCompatibleVersion = false;
        private bool m_isSemanticSegmentation = false;
        private DLTrainerSetup m_trainingSetup;

        private readonly ValidationViewModel m_validation;
        private readonly PreviewViewModel m_preview;
        private readonly LogInOutPopupViewModel m_authentication;

        public TrainerViewModel(ITrainerViewModelSite site, LogInOutPopupViewModel authenticationViewModel)
        {
            m_site = site;
            m_classes = new ReversibleObservableCollection<TrainerClassViewModel>();
            m_trainingSetup = new DLTrainerSetup();

            // The validation view model and its handler must exist before the next call, because
            // the setters it triggers reset validation and ask the site to validate.
            m_validation = new ValidationViewModel();
            m_validation.PropertyChanged += OnValidationPropertyChanged;

            // Trace for the initial SemanticLocal: turning semantic on first makes
            // UpdateTrainingOption pick SemanticCloud, because the local flag is still false.
            // Turning local on then settles TrainingOption back to SemanticLocal. The site is
            // asked to save after each TrainingOption change. Preview and authentication are
            // assigned only afterwards, and this path reads neither.
            UpdateSegmentationTypeAndLocation(m_trainingOption);

            m_preview = new PreviewViewModel();
            m_authentication = authenticationViewModel;
        }

        public ValidationViewModel Validation => m_validation;
        public PreviewViewModel Preview => m_preview;

        public LogInOutPopupViewModel Authentication => m_authentication;

        public string Title
        {
            get => m_title;
            set
            {
                if (m_title != value)
                {
                    m_title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        public Guid Guid
        {
            get => m_guid;
            set
            {
                if (m_guid != value)
                {
                    m_guid = value;
                    OnPropertyChanged(nameof(Guid));
                }
            }
        }

        public string Description
        {
            get => m_description;
            set
            {
                if (m_description != value)
                {
                    m_description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        public bool ShowInfo
        {
            get => m_showInfo;
            private set => SetProperty(ref m_showInfo, value);
        }

        public bool IsSemanticSegmentation
        {
            get => m_isSemanticSegmentation;
            set
            {
                if (m_isSemanticSegmentation != value)
                {
                    // Turning segmentation off while a checkpoint or ONNX model exists goes
                    // through m_site.ResetTrainingFunc, and only a true result applies it.
                    // Otherwise, re-raising the unchanged property makes bound controls snap back
                    // to true. Turning it on skips this check.
                    if ((HasCheckpoint || HasONNXModel) && !value)
                    {
                        if(m_site.ResetTrainingFunc())
                            SetIsSemanticSegmentation(false);
                        else
                            OnPropertyChanged(nameof(IsSemanticSegmentation));
                    }
                    else
                        SetIsSemanticSegmentation(value);
                }
            }
        }

        /// <summary>
        /// Applies the flag without the reset check. Switching to non-semantic also clears local
        /// training. It then resets validation messages and the modification flag, has the site
        /// revalidate and recomputes TrainingOption. The equality guards end the round trip through
        /// UpdateSegmentationTypeAndLocation.
        /// </summary>
        public void SetIsSemanticSegmentation(bool value)
        {
            if (m_isSemanticSegmentation != value)
            {
                m_isSemanticSegmentation = value;
                if (!m_isSemanticSegmentation)
                    SetIsLocalTraining(false);
                OnPropertyChanged(nameof(IsSemanticSegmentation));
                ResetValidationMessagesAndModificationState();
                m_site.ValidateTrainingSettings();
                UpdateTrainingOption();
            }
        }

        public bool IsLocalTraining
        {
            get => m_isLocalTraining;
            set
            {
                if (m_isLocalTraining != value)
                {
                    // Same rule as IsSemanticSegmentation: leaving local training while a
                    // checkpoint or model exists needs ResetTrainingFunc to return true, otherwise
                    // the binding is reverted.
                    if((HasCheckpoint || HasONNXModel) && !value)
                    {
                        if (m_site.ResetTrainingFunc())
                            SetIsLocalTraining(false);
                        else
                            OnPropertyChanged(nameof(IsLocalTraining));
                    }
                    else
                        SetIsLocalTraining(value);
                }

            }
        }


        /// <summary>
        /// Applies the flag directly. The upload and info flags are refreshed first because both
        /// depend on local versus cloud, then TrainingOption is recomputed and validation is reset.
        /// </summary>
        public void SetIsLocalTraining(bool isLocal)
        {
            if (m_isLocalTraining != isLocal)
            {
                m_isLocalTraining = isLocal;
                OnPropertyChanged(nameof(IsLocalTraining));
                UpdateCanUploadAndInfoMessage();
                UpdateTrainingOption();
                ResetValidationMessagesAndModificationState();
                m_site.ValidateTrainingSettings();
            }
        }

        public DLTrainingOption TrainingOption
        {
            get => m_trainingOption;
            set
            {
                if (m_trainingOption != value)
                {
                    m_trainingOption = value;
                    OnPropertyChanged(nameof(TrainingOption));
                    // The new option is mapped back onto the two flags; when they already match,
                    // those calls do nothing. The site is asked to save on every actual change,
                    // including those made by UpdateTrainingOption.
                    UpdateSegmentationTypeAndLocation(value);
                    m_site.SaveChanges("Update training options");
                }
            }
        }

        public bool CanUploadToCloud
        {
            get => m_canUploadToCloud;
            private set
            {
                if (m_canUploadToCloud != value)
                {
                    m_canUploadToCloud = value;
                    OnPropertyChanged(nameof(CanUploadToCloud));
                }
            }
        }

        public bool IsDrawingTipOpen
        {
            get => m_isDrawingTipOpen;
            set
            {
                if (m_isDrawingTipOpen != value)
                {
                    m_isDrawingTipOpen = value;
                    OnPropertyChanged(nameof(IsDrawingTipOpen));
                }
            }
        }
        public bool DontShowAgainDrawingTip
        {
            get => m_dontShowAgainDrawingTip;
            set
            {
                if (m_dontShowAgainDrawingTip != value)
                {
                    m_dontShowAgainDrawingTip = value;
                    OnPropertyChanged(nameof(DontShowAgainDrawingTip));
                }
            }
        }



        public ReversibleObservableCollection<TrainerClassViewModel> Classes
        {
            get => m_classes;
            private set
            {
                // Handlers are detached from the old collection and its items before the swap and
                // attached to the new ones, so removed classes no longer drive this view model.
                // The collection created in the constructor was never subscribed, and detaching
                // from it is a no-op. The value must not be null.
                foreach (var item in m_classes)
                {
                    item.PropertyChanged -= OnClassItem_PropertyChanged;
                }
                m_classes.CollectionChanged -= OnClasses_CollectionChanged;
                m_classes = value;
                m_classes.CollectionChanged += OnClasses_CollectionChanged;

                foreach (var item in m_classes)
                {
                    item.PropertyChanged += OnClassItem_PropertyChanged;
                }
                OnPropertyChanged(nameof(Classes));
                OnPropertyChanged(nameof(CanDeleteClasses));
            }
        }

        /// <summary>
        /// Deletion is offered only above two classes; with exactly two, this is false.
        /// </summary>
        public bool CanDeleteClasses => Classes.Count > 2;

        public IImage5D CurrentImage
        {
            get => m_currentImage;
            set
            {
                if (m_currentImage != value)
                {
                    m_currentImage = value;
                    OnPropertyChanged(nameof(CurrentImage));
                    // A new image makes the site revalidate the training settings.
                    m_site.ValidateTrainingSettings();
                }
            }
        }

        public TrainerImagesetItem PrimaryImage
        {
            get => m_primaryImage;
            set
            {
                if (m_primaryImage != value)
                {
                    m_primaryImage = value;

                    OnPropertyChanged(nameof(PrimaryImage));
                }
            }
        }

        private TrainerImagesetItem[] m_trainingImagesets = Array.Empty<TrainerImagesetItem>();
        public TrainerImagesetItem[] TrainingImagesets
        {
            get => m_trainingImagesets;
            set
            {
                if (m_trainingImagesets != value)
                {
                    m_trainingImagesets = value;
                    OnPropertyChanged(nameof(TrainingImagesets));
                    OnPropertyChanged(nameof(HasTrainingImagesets));
                    m_site.ValidateTrainingSettings();
                }
            }
        }

        public bool HasTrainingImagesets => (TrainingImagesets != null && TrainingImagesets.Length > 0);


        public string ImagesetInfo
        {
            get => m_imageSetInfo;
            set
            {
                if (m_imageSetInfo != value)
                {
                    m_imageSetInfo = value;
                    OnPropertyChanged(nameof(ImagesetInfo));
                }
            }
        }

        public string ImagesetInfoTooltip
        {
            get => m_imageSetInfoTooltip;
            set
            {
                if (m_imageSetInfoTooltip != value)
                {
                    m_imageSetInfoTooltip = value;
                    OnPropertyChanged(nameof(ImagesetInfoTooltip));
                }
            }
        }

        public calnera.objectstore.ScopeID[] GetTrainingScopeIds()
        {
            // Projects each training imageset to its scope ID in the same order; an empty array
            // yields an empty result.
            return TrainingImagesets.Select(x => x.ScopeID).ToArray();
        }

        public void SetClasses(IEnumerable<TrainerClassViewModel> classes)
        {
            // Going through the Classes setter rewires the handlers; the preview then receives the
            // new list.
            Classes = new ReversibleObservableCollection<TrainerClassViewModel>(classes);
            m_preview.UpdatePreviewClasses(Classes);
        }

        public TrainerClassViewModel ActiveClass
        {
            get => m_activeClass;
            set
            {
                if (m_activeClass != value)
                {
                    // The counter is raised while the old class is deactivated and the new one
                    // activated, so the item handler ignores those IsActive events. Without it,
                    // deactivating the old class would set ActiveClass to null mid-switch.
                    m_suspendActiveClass++;
                    if (m_activeClass != null)
                    {
                        m_activeClass.IsActive = false;
                    }
                    m_activeClass = value;
                    if (m_activeClass != null)
                    {
                        m_activeClass.IsActive = true;
                    }
                    m_suspendActiveClass--;
                    OnPropertyChanged(nameof(ActiveClass));
                }
            }
        }
        public List<Channel> Channels
        {
            get => m_channels;
            set
            {
                if (m_channels != value)
                {
                    m_channels = value;
                    OnPropertyChanged(nameof(Channels));
                }
            }
        }

        public List<Channel> SelectedChannels
        {
            get => m_selectedChannels;
            set
            {
                // Compared as sets: a list of the same length that contains every current channel
                // counts as unchanged, so a reordered list raises nothing. Otherwise the list is
                // stored sorted by Id, and CanTrain and the upload flags are recomputed, since
                // both need at least one channel.
                if (m_selectedChannels.Count == value.Count && m_selectedChannels.All(value.Contains))
                {
                    return;
                }
                m_selectedChannels = value.OrderBy(ch => ch.Id).ToList();
                OnPropertyChanged(nameof(SelectedChannels));
                UpdateCanTrain();
                UpdateCanUploadAndInfoMessage();
            }
        }

        public void UpdateChannelInfo(List<Channel> channels)
        {
            // Copies name and colour by position onto the existing channel objects, only over the
            // shorter list. For example, with 4 stored and 3 given, the first 3 are updated and
            // the 4th is left as it was. The list is not replaced, so no Channels notification is
            // raised.
            int count = Math.Min(m_channels.Count, channels.Count);
            for (int i = 0; i < count; i++)
            {
                var c = m_channels[i];
                var uiChannel = channels[i];
                c.Name = uiChannel.Name;
                c.ChannelColor = uiChannel.ChannelColor;
            }
        }

        public bool IsRunning
        {
            get => m_isRunning;
            set
            {
                if (m_isRunning != value)
                {
                    m_isRunning = value;
                    OnPropertyChanged(nameof(IsRunning));
                    // A running job disables both model runs and training.
                    OnPropertyChanged(nameof(CanRunModel));
                    UpdateCanTrain();
                }
            }
        }

        public string TrainingFolder
        {
            get => m_trainingFolder;
            set
            {
                if (m_trainingFolder != value)
                {
                    m_trainingFolder = value;
                    OnPropertyChanged(nameof(TrainingFolder));
                }
            }
        }

        public string OnnxModel
        {
            get => m_modelPath;
            set
            {
                if (m_modelPath != value)
                {
                    m_modelPath = value;
                    // HasONNXModel and CanRunModel derive from this path, so they are notified
                    // too.
                    OnPropertyChanged(nameof(HasONNXModel));
                    OnPropertyChanged(nameof(CanRunModel));
                    OnPropertyChanged(nameof(OnnxModel));
                }
            }
        }

        public string Checkpoint
        {
            get => m_checkpointPath;
            set
            {
                if (m_checkpointPath != value)
                {
                    m_checkpointPath = value;
                    // The train button label and HasCheckpoint derive from the checkpoint path.
                    OnPropertyChanged(nameof(TrainButtonName));
                    OnPropertyChanged(nameof(HasCheckpoint));
                    OnPropertyChanged(nameof(Checkpoint));
                }
            }
        }

        public string CheckpointVersionPath
        {
            get => m_version;
            set
            {
                if (m_version != value)
                {
                    m_version = value;
                    OnPropertyChanged(nameof(CheckpointVersionPath));
                }
            }
        }

        public float? CheckpointIoU
        {
            get => m_checkpointIoU;
            set
            {
                if (m_checkpointIoU != value)
                {
                    m_checkpointIoU = value;
                    OnPropertyChanged(nameof(CheckpointIoU));
                }
            }
        }

        public bool HasONNXModel => ValidationHelper.IsValid(OnnxModel);

        public bool HasCheckpoint => ValidationHelper.IsValid(Checkpoint);

        public bool IsViewerPreviewAware
        {
            get => m_isViewerPreviewAware;
            set
            {
                if (m_isViewerPreviewAware != value)
                {
                    m_isViewerPreviewAware = value;
                    OnPropertyChanged(nameof(IsViewerPreviewAware));
                    m_preview.UpdatePreviewMode(value);
                }
            }
        }

        public bool CanTrain
        {
            get => m_canTrain;
            private set
            {
                if (m_canTrain != value)
                {
                    m_canTrain = value;
                    OnPropertyChanged(nameof(CanTrain));
                }
            }
        }

        /// <summary>
        /// Needs no running job, a model path accepted by ValidationHelper.IsValid, and
        /// IsCompatible; the setters of IsRunning, OnnxModel and IsCompatible each notify this
        /// property.
        /// </summary>
        public bool CanRunModel => IsRunning == false && HasONNXModel && IsCompatible;

        public bool HasCompatibleVersion
        {
            get { return m_hasCompatibleVersion; }
            set
            {
                if (m_hasCompatibleVersion != value)
                {
                    m_hasCompatibleVersion = value;
                    OnPropertyChanged(nameof(HasCompatibleVersion));
                    // The compatible-version flag feeds both the button label and CanTrain.
                    OnPropertyChanged(nameof(TrainButtonName));
                    UpdateCanTrain();
                }
            }
        }

        public bool IsDrawToolActive
        {
            get => m_drawToolActive;
            set
            {
                if (m_drawToolActive != value)
                {
                    m_drawToolActive = value;
                    OnPropertyChanged(nameof(IsDrawToolActive));
                }
            }
        }

        public bool DrawToolPossible
        {
            get => m_drawToolPossible;
            set
            {
                if (m_drawToolPossible != value)
                {
                    m_drawToolPossible = value;
                    OnPropertyChanged(nameof(DrawToolPossible));
                }
            }
        }

        public ITrainerViewModelSite Site => m_site;

        /// <summary>
        /// Shows the continue label only when there is both a valid checkpoint and a compatible
        /// version; a checkpoint with HasCompatibleVersion false still shows the plain train label.
        /// </summary>
        public string TrainButtonName => (!HasCheckpoint || !HasCompatibleVersion ? Resources.ResourceStrings.DLTrainer_TrainButton : Resources.ResourceStrings.DLTrainer_ContinueTrainButton);

        public bool UseAllPlanesWithAnyObject
        {
            get
            {
                return m_useAllPlanesWithAnyObject;
            }

            set
            {
                if (m_useAllPlanesWithAnyObject != value)
                {
                    m_useAllPlanesWithAnyObject = value;
                    OnPropertyChanged(nameof(UseAllPlanesWithAnyObject));
                }
            }
        }

        public bool IsCompatible
        {
            get => m_isCompatible;
            set
            {
                if (m_isCompatible != value)
                {
                    m_isCompatible = value;
                    OnPropertyChanged(nameof(IsCompatible));
                    OnPropertyChanged(nameof(CanRunModel));
                }
            }
        }

        public PixelType PixelType
        {
            get => m_pixelType;
            set
            {
                if (m_pixelType != value)
                {
                    m_pixelType = value;
                    OnPropertyChanged(nameof(PixelType));
                }
            }
        }

        public bool HasModifications
        {
            get => m_notificationsHaveChanged;
            internal set
            {
                if (m_notificationsHaveChanged != value)
                {
                    m_notificationsHaveChanged = value;
                    // The site revalidates before listeners see the new flag.
                    m_site.ValidateTrainingSettings();
                    OnPropertyChanged(nameof(HasModifications));
                }
            }
        }

        public DLTrainerSetup TrainingSetup
        {
            get { return m_trainingSetup; }
            internal set
            {
                if (m_trainingSetup != value)
                {
                    m_trainingSetup = value;
                    OnPropertyChanged(nameof(TrainingSetup));
                }
            }
        }

        private void OnClasses_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove, replace or move refreshes CanDeleteClasses, the preview's class
            // list and CanTrain; Classes itself is re-announced only while the draw tool is
            // active.
            OnPropertyChanged(nameof(CanDeleteClasses));
            if (IsDrawToolActive)
            {
                OnPropertyChanged(nameof(Classes));
            }
            m_preview.UpdatePreviewClasses(Classes);
            UpdateCanTrain();

            // A move keeps the same items, so their handlers stay attached as they are.
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                return; // nothing to do for move
            }

            if (e.OldItems != null)
            {
                // Removed items lose the handler and added ones gain it; each item must implement
                // INotifyPropertyChanged or the cast throws.
                foreach (var item in e.OldItems)
                {
                    ((INotifyPropertyChanged)item).PropertyChanged -= OnClassItem_PropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    ((INotifyPropertyChanged)item).PropertyChanged += OnClassItem_PropertyChanged;
                }
            }
        }

        private void OnClassItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores events raised while the ActiveClass setter is flipping IsActive flags.
            if (m_suspendActiveClass > 0)
            {
                return;
            }

            bool activeClassChanged = false;
            if (sender is TrainerClassViewModel changedItem)
            {
                switch (e.PropertyName)
                {
                    // An item that turns itself active becomes ActiveClass; one that turns
                    // inactive clears ActiveClass to null until another item activates.
                    case nameof(TrainerClassViewModel.IsActive):
                        ActiveClass = changedItem.IsActive ? changedItem : null;
                        break;
                    // A colour change is saved through the site and raises a Color notification on
                    // this view model. If the item is the active class, ActiveClass is
                    // re-announced as well.
                    case nameof(TrainerClassViewModel.Color):
                        m_site.SaveChanges("Change training class color");
                        OnPropertyChanged(nameof(Color));
                        activeClassChanged = changedItem.IsActive;
                        break;
                    case nameof(TrainerClassViewModel.Name):
                        activeClassChanged = changedItem.IsActive;
                        break;
                    case nameof(TrainerClassViewModel.HasObjects):
                        // Recomputes CanTrain, which checks the assigned objects of each class.
                        UpdateCanTrain();
                        break;
                }
            }

            // Re-raising ActiveClass lets bindings to the active class's name or colour refresh
            // even though the reference is unchanged.
            if (activeClassChanged)
            {
                OnPropertyChanged(nameof(ActiveClass));
            }
        }

        void OnValidationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to the error list matter; both CanTrain and CanUploadToCloud require
            // ValidationErrors to be null.
            if (e.PropertyName == nameof(Validation.ValidationErrors))
            {
                UpdateCanTrain();
                UpdateCanUploadAndInfoMessage();
            }
        }

        private void UpdateCanTrain()
        {
            // Training is allowed when no job runs, every class has at least one assigned object,
            // at least one channel is selected, the version is compatible and ValidationErrors is
            // null. With an empty Classes collection, the All check is true.
            CanTrain = !m_isRunning && Classes.All(c => c.AssignedObjects.Count > 0) && SelectedChannels.Count > 0 && HasCompatibleVersion && m_validation.ValidationErrors == null;
        }

        internal void UpdateCanUploadAndInfoMessage()
        {
            // Upload needs cloud mode, a signed-in user, a selected channel and no validation
            // errors; the info hint shows in cloud mode while not signed in. Both expressions stop
            // at the local-training test before reading the authentication state.
            CanUploadToCloud = !m_isLocalTraining && m_authentication.Auth.IsAuthenticated && SelectedChannels.Any() && m_validation.ValidationErrors == null;
            ShowInfo = !m_isLocalTraining && !m_authentication.Auth.IsAuthenticated;
        }

        private void UpdateTrainingOption()
        {
            // A semantic setup picks local or cloud from IsLocalTraining. A non-semantic setup
            // maps to PanopticLocal, and SetIsSemanticSegmentation(false) has already cleared the
            // local flag.
            if (IsSemanticSegmentation)
            {
                TrainingOption = IsLocalTraining ? DLTrainingOption.SemanticLocal : DLTrainingOption.SemanticCloud;
            }
            else
            {
                TrainingOption = DLTrainingOption.PanopticLocal;
            }
        }

        private void UpdateSegmentationTypeAndLocation(DLTrainingOption trainingOption)
        {
            // Maps an option onto the two flags; any value not listed is treated like
            // SemanticLocal.
            switch (trainingOption)
            {
                case DLTrainingOption.SemanticCloud:
                    SetIsSemanticSegmentation(true);
                    SetIsLocalTraining(false);
                    break;
                case DLTrainingOption.PanopticLocal:
                    SetIsSemanticSegmentation(false);
                    SetIsLocalTraining(false);
                    break;
                case DLTrainingOption.SemanticLocal:
                default:
                    SetIsSemanticSegmentation(true);
                    SetIsLocalTraining(true);
                    break;
            }
        }

        private void ResetValidationMessagesAndModificationState()
        {
            // Clears all validation messages and the modification flag; HasModifications triggers
            // a site validation only if it was true.
            m_validation.ResetAll();
            HasModifications = false;
        }
    }


}
