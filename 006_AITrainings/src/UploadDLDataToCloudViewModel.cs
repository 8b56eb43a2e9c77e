/*
 * Backs the dialog where a user picks image sets and options before training data is sent to the
 * cloud. The constructor derives defaults such as custom mode, cropping and skipping empty areas
 * from the display options. Each item's PropertyChanged event then feeds ImageSetPropertyChanged,
 * which re-raises the summary strings and UploadPossible. InitializeDatasetName has to be awaited
 * after construction. It loads the names already used in the cloud, may rename the proposed
 * dataset and sets IsInitialized; until then UploadPossible stays false. Every assignment to
 * DataSetName is checked against that loaded list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using AITrainings.ariviscloud;
using AITrainings.Resources;
using Vision.Wpf.Controls;

namespace AITrainings
{
    public class UploadDLDataToCloudViewModel : DataErrorInfoModel
    {
        /// <summary>
        /// Dataset names found in the cloud by InitializeDatasetName, compared exactly against the
        /// trimmed proposed name; the list is empty until that method has run.
        /// </summary>
        private readonly List<string> m_alreadyUsedDatasetNames = new List<string>();
        private readonly ICalneraCloudService m_calneraCloudService;
        private bool _isCustomModeSelected;
        private UploadImageSetItem[] _availableScopeSets;
        private string _dataSetName;
        private bool _areAllImageSetsSelected;
        private bool _cropInXAndY;
        private bool _skipEmptyAreas;
        private bool _includeObjectsOfClasses;
        private bool _isInitialized;

        internal UploadDLDataToCloudViewModel(UploadDialogDisplayOptions options, ICalneraCloudService cloudService)
        {
            Options = options;
            m_calneraCloudService = cloudService;

            SelectAllCommand = RelayCommand.Create(SelectedAll);

            // This goes through the init accessor, which subscribes to every item, and it must run
            // before the select-all check that follows, because that check reads
            // AvailableImageSets.
            AvailableImageSets = options.MatchingImageSets.ToArray();
            ShowHiddenImageSetsWarning = options.ShowHiddenImageSetsWarning;

            AreAllImageSetsSelected = AvailableImageSets.All(imgSet => imgSet.IsSelected);

            TrainingHasObjects = options.MatchingImageSets.Any(scope => scope.ObjectCount > 0);
            // Custom mode is forced when single-image-set mode is off and no set has objects; e.g.
            // three sets that all have ObjectCount 0 give true, so IsCustomModeSelected also
            // starts true.
            OnlyCustomModeAvailable = !options.SingleImageSetModeActive && !TrainingHasObjects;
            IncludeObjectsOfClasses = TrainingHasObjects;
            IsCustomModeSelected = OnlyCustomModeAvailable;

            CropInXAndY = TrainingHasObjects;
            // The setter validates at once, but no used names are loaded yet, so only a blank name
            // is flagged here.
            DataSetName = options.DataSetName;
            // The checkbox text is picked by which dimensions exist; with neither planes nor
            // timepoints the option is hidden.
            if (options.HasPlanes && options.HasTimepoints)
            {
                SkipEmptyAreaDescription = ResourceStrings.AITrainingsUploadDialog_SkipEmptyPlanesAndTimepointsCheckbox;
                ShowSkipEmptyAreasOption = true;
            }
            else if (options.HasPlanes)
            {
                SkipEmptyAreaDescription = ResourceStrings.AITrainingsUploadDialog_SkipEmptyPlanesCheckbox;
                ShowSkipEmptyAreasOption = true;
            }
            else if (options.HasTimepoints)
            {
                SkipEmptyAreaDescription = ResourceStrings.AITrainingsUploadDialog_SkipEmptyTimePointsCheckbox;
                ShowSkipEmptyAreasOption = true;
            }
            else // not option.HasPlanes && !options.HasTimepoints
            {
                SkipEmptyAreaDescription = string.Empty;
                ShowSkipEmptyAreasOption = false;
            }
            // Skipping empty areas starts checked only when there are objects and the option is
            // shown.
            SkipEmptyAreas = TrainingHasObjects && ShowSkipEmptyAreasOption;

            // E.g. classes Nucleus and Membrane give "Nucleus, Membrane".
            ClassNames = string.Join(", ", options.Classes.Select(x => x.className));
            // Counts sets with ObjectCount above zero; this is the file count outside custom and
            // single-image-set mode.
            AnnotatedImageSetCount = options.MatchingImageSets.Count(x => x.IsAnnotated);
        }

        public System.Windows.Input.ICommand SelectAllCommand { get; }

        public bool OnlyCustomModeAvailable { get; }

        public string SkipEmptyAreaDescription { get; }

        public bool SingleImageSetModeActive => Options.SingleImageSetModeActive;

        public UploadDialogDisplayOptions Options { get; }

        /// <summary>
        /// A mode change alters which sets count, so the upload check and both summary strings are
        /// re-raised.
        /// </summary>
        public bool IsCustomModeSelected
        {
            get { return _isCustomModeSelected; }
            set
            {
                SetProperty(ref _isCustomModeSelected, value);
                OnPropertyChanged(nameof(UploadPossible));
                OnPropertyChanged(nameof(FileToBeUploadedString));
                OnPropertyChanged(nameof(AnnotationString));
            }
        }

        public bool TrainingHasObjects { get; }

        public string ChannelNames => Options.ChannelNames;

        public string ClassNames { get; }

        public bool ShowHiddenImageSetsWarning { get; }

        public string PixelType => Options.PixelType;

        public string ModelType => Options.ModelType;

        /// <summary>
        /// Exactly one annotation uses the singular text; every other count, zero included, is
        /// formatted into the plural text with invariant digits.
        /// </summary>
        public string AnnotationString
        {
            get
            {
                int count = NumberOfAnnotationsToBeUploaded;
                if (count == 1)
                    return ResourceStrings.AITrainingsUploadDialog_AnnotationCountSingular;

                var countString = count.ToString(CultureInfo.InvariantCulture);

                return string.Format(ResourceStrings.AITrainingsUploadDialog_AnnotationCount, countString);
            }
        }

        /// <summary>
        /// Outside custom mode every set is summed, selected or not, which matches the upload of
        /// all annotated sets; in custom mode only selected sets count. E.g. sets with 3 and 5
        /// objects where only the first is selected give 8 normally and 3 in custom mode. With
        /// IncludeObjectsOfClasses off the result is 0.
        /// </summary>
        internal int NumberOfAnnotationsToBeUploaded
        {
            get
            {
                int count = 0;

                if (IncludeObjectsOfClasses)
                {
                    if (IsCustomModeSelected == false)
                    {
                        count = AvailableImageSets.Sum(x => x.ObjectCount);
                    }
                    else
                    {
                        foreach (UploadImageSetItem item in AvailableImageSets)
                        {
                            if (item.IsSelected)
                            {
                                count += item.ObjectCount;
                            }
                        }
                    }
                }
                else
                {
                    count = 0;
                }

                return count;
            }
        }

        /// <summary>
        /// Subscribes to each item before the array is stored, so selection changes reach
        /// ImageSetPropertyChanged.
        /// </summary>
        public UploadImageSetItem[] AvailableImageSets
        {
            get => _availableScopeSets;
            init
            {
                foreach (var imgSet in value)
                {
                    imgSet.PropertyChanged += ImageSetPropertyChanged;
                }

                SetProperty(ref _availableScopeSets, value);
            }
        }

        public string DataSetName
        {
            get => _dataSetName;
            set
            {
                // The value is stored first, so ValidateDatasetName and UploadPossible see the new
                // name.
                SetProperty(ref _dataSetName, value);
                ValidateDatasetName();
                OnPropertyChanged(nameof(UploadPossible));
            }
        }

        /// <summary>
        /// Only reports the state; SelectedAll is what changes the items.
        /// </summary>
        public bool AreAllImageSetsSelected
        {
            get => _areAllImageSetsSelected;
            set
            {
                SetProperty(ref _areAllImageSetsSelected, value);
                OnPropertyChanged(nameof(FileToBeUploadedString));
                OnPropertyChanged(nameof(AnnotationString));
            }
        }

        public bool CropInXAndY
        {
            get => _cropInXAndY;
            set => SetProperty(ref _cropInXAndY, value);
        }

        public bool SkipEmptyAreas
        {
            get => _skipEmptyAreas;
            set => SetProperty(ref _skipEmptyAreas, value);
        }

        public bool IncludeObjectsOfClasses
        {
            get => _includeObjectsOfClasses;
            set
            {
                SetProperty(ref _includeObjectsOfClasses, value);
                // Switching objects on or off changes the annotation count text.
                OnPropertyChanged(nameof(AnnotationString));
            }
        }

        public string FileToBeUploadedString
        {
            get
            {
                // ensure correct numbering in single image set mode
                int count = AnnotatedImageSetCount;
                // In custom or single-image-set mode the count is the number of selected sets.
                // E.g. five sets, two annotated and three selected, give 2 normally and 3 in
                // custom mode; a count of exactly 1 picks the singular text.
                if (IsCustomModeSelected || SingleImageSetModeActive)
                    count = AvailableImageSets.Count(ais => ais.IsSelected);

                if (count == 1)
                    return ResourceStrings.AITrainingsUploadDialog_FilesToBeUploaded_Single;

                return string.Format(ResourceStrings.AITrainingsUploadDialog_FilesToBeUploaded_Plural, count.ToString(CultureInfo.InvariantCulture));
            }
        }

        public int AnnotatedImageSetCount { get; }

        public bool ShowSkipEmptyAreasOption { get; }

        /// <summary>
        /// False until InitializeDatasetName has finished, and while the name is blank or taken.
        /// After that, custom or single-image-set mode needs at least one selected set, and the
        /// default mode needs a set with objects.
        /// </summary>
        public bool UploadPossible
        {
            get
            {
                if(IsInitialized == false || IsDatasetNameInvalid())
                    return false;

                if (IsCustomModeSelected || SingleImageSetModeActive)
                    return AvailableImageSets.Any(imgSet => imgSet.IsSelected);

                return TrainingHasObjects;
            }
        }

        public bool IsInitialized
        {
            get => _isInitialized;
            private set
            {
                // UploadPossible is re-raised only when SetProperty reports a change.
                if(SetProperty(ref _isInitialized, value))
                    OnPropertyChanged(nameof(UploadPossible));
            }
        }

        /// <summary>
        /// Clears IsInitialized while one page of up to 1000 names, sorted by name, is fetched;
        /// names beyond that page are not loaded. Any exception is swallowed, so a failed request
        /// leaves the name as it was and still ends with IsInitialized true.
        /// </summary>
        internal async Task InitializeDatasetName()
        {
            IsInitialized = false;
            try
            {
                var datasets = await m_calneraCloudService.GetAllDatasetsAsync(pageNumber: 1, pageSize: 1000, sort: "name");
                foreach (var dataset in datasets.Data)
                {
                    // this.DataSetName already occupied
                    if (dataset.Name != null)
                        m_alreadyUsedDatasetNames.Add(dataset.Name);
                }

                // A blank or taken name is replaced by a free one built from it.
                if (IsDatasetNameInvalid())
                    CreateUnusedDatasetName();
            }
            catch
            {
                // ignore
            }

            IsInitialized = true;

            // Raised here because, when the name is kept, its setter has not run since the used
            // names were loaded.
            OnPropertyChanged(nameof(DataSetName));
            OnPropertyChanged(nameof(UploadPossible));

            // Re-validates against the loaded list, so the error state matches it even when the
            // name was left unchanged.
            ValidateDatasetName();
        }

        private bool IsDatasetNameInvalid()
        {
            // Null and whitespace-only names count as invalid, and surrounding spaces are ignored
            // in the comparison.
            var name = DataSetName?.Trim();

            if (string.IsNullOrEmpty(name))
                return true;

            return m_alreadyUsedDatasetNames.Contains(name);
        }

        private void ValidateDatasetName()
        {
            if (IsDatasetNameInvalid())
                SetError(nameof(DataSetName), ResourceStrings.AITrainingsUploadDialog_DatasetNameAlreadyExists_Error);
            else
                ClearErrors(nameof(DataSetName));
        }

        private void ImageSetPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only selection changes matter; other item properties are ignored.
            if (e.PropertyName == nameof(UploadImageSetItem.IsSelected))
            {
                // Recomputed from the items, so toggling single items keeps the select-all state
                // in step.
                AreAllImageSetsSelected = AvailableImageSets.All(imgSet => imgSet.IsSelected);
                OnPropertyChanged(nameof(FileToBeUploadedString));
                OnPropertyChanged(nameof(UploadPossible));
                OnPropertyChanged(nameof(AnnotationString));
            }
        }

        /// <summary>
        /// Toggles every item: if all are selected, all are cleared; otherwise all are selected.
        /// Each item change runs ImageSetPropertyChanged, which recomputes AreAllImageSetsSelected.
        /// The assignments after the loops also decide the state when there are no items, because
        /// then no item event fires.
        /// </summary>
        private void SelectedAll()
        {
            if (AreAllImageSetsSelected)
            {
                foreach (var imgSet in AvailableImageSets)
                {
                    imgSet.IsSelected = false;
                }
                AreAllImageSetsSelected = false;
            }
            else
            {
                foreach (var scope in AvailableImageSets)
                {
                    scope.IsSelected = true;
                }
                AreAllImageSetsSelected = true;
            }
        }

        /// <summary>
        /// Adds a counter starting at 2 until the name is free; e.g. "Cells" with "Cells" and
        /// "Cells 2" already used becomes "Cells 3". A blank name falls back to "Dataset".
        /// </summary>
        private void CreateUnusedDatasetName()
        {
            string name = DataSetName.Trim();
            if (string.IsNullOrEmpty(name))
            {
                name = "Dataset";
            }

            int num = 1;
            string candidate = name;
            while(m_alreadyUsedDatasetNames.Contains(candidate))
            {
                candidate = $"{name} {++num}";
            }

            // Assigning through the setter validates the new name and re-raises UploadPossible.
            DataSetName = candidate;
        }
    }

    /// <summary>
    /// One selectable row per image set; the view model listens to its IsSelected changes.
    /// </summary>
    public class UploadImageSetItem : PropertyChangedModel
    {
        private bool _isSelected;

        /// <summary>
        /// Id of the image set
        /// </summary>
        public required string Id { get; init; }

        /// <summary>
        /// Name of the image set
        /// </summary>
        public required string Name { get; init; }

        /// <summary>
        /// Description typically indicating if ground truth and/id current ROI
        /// </summary>
        public string Description
        {
            // Annotated takes precedence over current, and the result is null when neither
            // applies.
            get
            {
                if (IsAnnotated)
                    return ResourceStrings.AITrainingsUploadDialog_ImageSetDescription_annotaded;

                if(IsCurrent)
                    return ResourceStrings.AITrainingsUploadDialog_ImageSetDescription_current;

                return null;
            }
        }

        /// <summary>
        /// The number of objects of the relevant classes.
        /// </summary>
        public int ObjectCount { get; init; }

        /// <summary>
        /// If this image set has ground truth.
        /// </summary>
        public bool IsAnnotated => ObjectCount > 0;

        /// <summary>
        /// If this image set is the image set that is currently loaded.
        /// </summary>
        public bool IsCurrent { get; init; }

        /// <summary>
        /// Marks if this image set is to be uploaded.
        /// </summary>
        /// <remarks>Per default all image sets with ground truth ('IsAnnotated') are uploaded.
        /// Optionally the trainers can also upload or remove individual image sets, e.g. for data augmentation.</remarks>
        public required bool IsSelected
        {
            get => _isSelected;
            // The change is raised through SetProperty, and ImageSetPropertyChanged picks it up.
            set => SetProperty(ref _isSelected, value);
        }
    }
}
