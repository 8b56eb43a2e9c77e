/*
 * Builds the settings panel for an object import operation with four editable property models: the
 * input tag filter, a preserve-tags switch, an include-compartments switch and a list of tags to
 * remove. Each model starts from the operation's current value, and its PropertyChanged handler
 * writes edits back into the operation. OperationChanged does the reverse and copies the
 * operation's values back into the models. The two tag lists are bridged to the operation through
 * TagsAdapter objects, which this class creates and disposes. The preserve-tags switch also
 * decides whether the tags-to-remove list can be edited.
 */
using calnera.analysis.core;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysisoperations.import;

namespace calnera.analysis.ui.generic.segmentation
{
    internal class ImportDocumentAnnotationsViewModel : GenericViewModelBase<ImportAnnotationOperation>
    {
        #region Properties

        #region TagsForInput

        /// <summary>
        /// Tag filter that picks which document objects are imported; the operation is updated
        /// through its adapter rather than from the model directly.
        /// </summary>
        private TagsPropertyModel _tagsForInput;

        private TagsAdapter _tagsForInputAdapter;

        #endregion TagsForInput

        #region CopyTags

        private BooleanPropertyModel _copyTags;

        #endregion CopyTags

        #region CopyCompartments

        private BooleanPropertyModel _copyCompartments;

        #endregion CopyCompartments

        #region TagsToRemove

        /// <summary>
        /// Tags stripped from imported objects; this model is enabled only while Operation.CopyTags
        /// is true, both at creation and whenever CopyTags changes.
        /// </summary>
        private TagsPropertyModel _tagsToRemove;

        private TagsAdapter _tagsToRemoveAdapter;

        #endregion TagsToRemove

        #endregion Properties

        public ImportDocumentAnnotationsViewModel(Experiment experiment, ImportAnnotationOperation operation) 
            : base(experiment, operation)
        {
            // InitializeProperties reads Operation and Experiment, so it has to run after the base
            // constructor has received them.
            this.InitializeProperties();
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            // The null-conditional calls skip any adapter that was never assigned.
            _tagsForInputAdapter?.Dispose();
            _tagsToRemoveAdapter?.Dispose();
        }

        public override void InitializeOperation()
        {
            // Sets the color settings on the operation's adapter to MULTICLASS mode.
            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.MULTICLASS);
        }

        private void InitializeProperties()
        {
            #region TagsForInput

            _tagsForInput = new TagsPropertyModel
            {
                Id = "TagsForInput",
                Name = "Tags",
                Description = "Add document objects that are marked by one of these tags to the available analysis objects.\nSeparate tags with a comma.\nYou can also use wildcards to load objects in a fuzzier way.\nAt the moment, we support * for any arbitrary string.",
            };

            // Seeding SelectedTags from the operation makes the field open with the tags the
            // operation already holds.
            _tagsForInputAdapter = new TagsAdapter(Experiment, _tagsForInput, false)
            {
                SelectedTags = Operation.TagsForInput
            };
            
            // nameof gives only the member name, so this is the same "SelectedTags" key as
            // nameof(TagsPropertyModel.SelectedTags) further down; the new value is read from the
            // adapter, not from the model.
            _tagsForInput.PropertyChanged += Update(nameof(TagsAdapter.SelectedTags), e =>
            {
                Operation.TagsForInput = _tagsForInputAdapter.SelectedTags;
            });

            #endregion TagsForInput

            #region CopyTags
            
            _copyTags = new BooleanPropertyModel
            {
                Id = "CopyTags",
                Name = "Preserve tags on import",
                Description = "Check this option to import objects and all their tags.\nUncheck this object to only load the objects, the only tag the will have is the name of the operation.",
                Value = Operation.CopyTags,
            };
            
            _copyTags.PropertyChanged += Update(e =>
            {
                Operation.CopyTags = _copyTags.Value;
                // The lambda reads _tagsToRemove when it runs, so that field, created further
                // down, has to exist before _copyTags first changes; unchecking CopyTags disables
                // the remove list.
                _tagsToRemove.IsEnabled = Operation.CopyTags;
            });

            #endregion CopyTags

            #region CopyCompartments

            _copyCompartments = new BooleanPropertyModel
            {
                Id = "CopyCompartments",
                Name = "Include compartments",
                Description = "Check this option to import children of segments.\nIf your tag filter loads both parents and children but this option is not checked the parent child relation will not be maintained.",
                IsAdvanced = true,
                Value = Operation.CopyCompartments,
            };
            
            _copyCompartments.PropertyChanged += Update(e =>
            {
                Operation.CopyCompartments = _copyCompartments.Value;
            });

            #endregion CopyCompartments
            
            #region TagsToRemove

            // MinimumNumberOfInputs = 0 allows an empty list, and without wildcard support only
            // exact tag names are accepted.
            _tagsToRemove = new TagsPropertyModel
            {
                Id = "TagsToRemove",
                Name = "Remove tags",
                Description = "Select which tags to be removed while importing objects.\nSeparate tags with a comma.",
                MinimumNumberOfInputs = 0,
                SupportsWildcards = false,
                IsAdvanced = true,
                IsEnabled = Operation.CopyTags,
            };
            
            _tagsToRemoveAdapter = new TagsAdapter(Experiment, _tagsToRemove, false)
            {
                SelectedTags = Operation.TagsToRemove
            };

            _tagsToRemove.PropertyChanged += Update(nameof(TagsPropertyModel.SelectedTags), e =>
            {
                Operation.TagsToRemove = _tagsToRemoveAdapter.SelectedTags;
            });

            #endregion TagsToRemove
            
            // The models reach the panel only through Items; a model left out of this array is
            // still wired to the operation but is not exposed.
            Items = new PropertyModelBase[] 
            {
                _tagsForInput,
                _copyTags,
                _copyCompartments,
                _tagsToRemove,
            };
        }

        protected override void OperationChanged(string propertyName)
        {
            // propertyName is ignored, so every model is refreshed on any operation change; the
            // enabled state of the remove list is recomputed from CopyTags, in the same way as the
            // CopyTags handler.
            _tagsForInputAdapter.SelectedTags = Operation.TagsForInput;
            _copyTags.Value = Operation.CopyTags;
            _copyCompartments.Value = Operation.CopyCompartments;
            _tagsToRemove.IsEnabled = Operation.CopyTags;
            _tagsToRemoveAdapter.SelectedTags = Operation.TagsToRemove;
        }
    }
}
