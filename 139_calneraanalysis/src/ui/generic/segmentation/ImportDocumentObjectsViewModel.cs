/*
 * Builds the settings panel for an object import operation with four property models: the input
 * tag filter, an include-compartments switch, a copy-stored-features switch and a list of tags
 * passed on as output. Each model is seeded from the operation, and its PropertyChanged handler
 * writes user edits back into the operation. OperationChanged copies the operation's values back
 * into the models, so both sides stay in step. The two tag lists reach the operation through
 * TagsAdapter objects that this class owns and releases in DisposeManaged.
 */
using calnera.analysis.core;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysisoperations.import;

namespace calnera.analysis.ui.generic.segmentation
{
    internal class ImportDocumentObjectsViewModel : GenericViewModelBase<ImportObjectOperation>
    {
        #region Properties

        #region TagsForInput

        /// <summary>
        /// Tag filter that picks which document objects are imported; reads and writes go through
        /// _tagsForInputAdapter.
        /// </summary>
        private TagsPropertyModel _tagsForInput;

        private TagsAdapter _tagsForInputAdapter;

        #endregion TagsForInput

        #region CopyCompartments

        private BooleanPropertyModel _copyCompartments;

        #endregion CopyCompartments

        #region CopyStoredFeatures

        private BooleanPropertyModel _copyStoredFeatures;

        #endregion CopyStoredFeatures

        #region TagsForOutput

        /// <summary>
        /// Tags handed on as extra inputs to later operations; this list is optional and is shown
        /// only among the advanced settings.
        /// </summary>
        private TagsPropertyModel _tagsForOutput;

        private TagsAdapter _tagsForOutputAdapter;

        #endregion TagsForOutput

        #endregion Properties

        public ImportDocumentObjectsViewModel(Experiment experiment, ImportObjectOperation operation) 
            : base(experiment, operation)
        {
            // InitializeProperties reads Operation and Experiment, so it runs only after the base
            // constructor has taken them.
            this.InitializeProperties();
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            // The null-conditional calls skip adapters that were never assigned.
            _tagsForInputAdapter?.Dispose();
            _tagsForOutputAdapter?.Dispose();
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

            // The adapter starts with the operation's current input tags, so reopening the panel
            // shows the saved filter.
            _tagsForInputAdapter = new TagsAdapter(Experiment, _tagsForInput, false)
            {
                SelectedTags = Operation.TagsForInput
            };
            
            // nameof(TagsAdapter.SelectedTags) is the plain string "SelectedTags", the same key
            // used for the output list; the value is read back from the adapter, not from the
            // model.
            _tagsForInput.PropertyChanged += Update(nameof(TagsAdapter.SelectedTags), e =>
            {
                Operation.TagsForInput = _tagsForInputAdapter.SelectedTags;
            });

            #endregion TagsForInput

            #region CopyCompartments

            _copyCompartments = new BooleanPropertyModel
            {
                Id = "CopyCompartments",
                Name = "Include compartments",
                Description = "Check this option to import children of segments.\nIf your tag filter loads both parents and children but this option is not checked the parent child relation will not be maintained.",
                Value = Operation.CopyCompartments,
            };
            
            _copyCompartments.PropertyChanged += Update(e =>
            {
                // The boolean models keep no tag conversion, so their Value is copied straight
                // into the operation.
                Operation.CopyCompartments = _copyCompartments.Value;
            });

            #endregion CopyCompartments
            
            #region CopyStoredFeatures

            _copyStoredFeatures = new BooleanPropertyModel
            {
                Id = "CopyStoredFeatures",
                Name = "Copy stored features",
                Description = "Check this option to copy stored features with the objects on import.",
                Value = Operation.CopyStoredFeatures,
            };

            _copyStoredFeatures.PropertyChanged += Update(e =>
            {
                Operation.CopyStoredFeatures = _copyStoredFeatures.Value;
            });
            
            #endregion CopyStoredFeatures

            #region TagsForOutput

            // MinimumNumberOfInputs = 0 allows an empty selection, and with SupportsWildcards
            // false only exact tag names are accepted; TagType sets this list apart from the input
            // filter.
            _tagsForOutput = new TagsPropertyModel
            {
                Id = "TagsForOutput",
                Name = "Filtered by tag",
                Description = "Select which tags should be provided as additional inputs for following operations.",
                MinimumNumberOfInputs = 0,
                SupportsWildcards = false,
                TagType = "tag filter",
                IsAdvanced = true
            };
            
            _tagsForOutputAdapter = new TagsAdapter(Experiment, _tagsForOutput, false)
            {
                SelectedTags = Operation.TagsForOutput
            };

            _tagsForOutput.PropertyChanged += Update(nameof(TagsPropertyModel.SelectedTags), e =>
            {
                // The output tags are written to the operation only through the adapter's
                // SelectedTags, in the same way as the input filter.
                Operation.TagsForOutput = _tagsForOutputAdapter.SelectedTags;
            });

            #endregion TagsForOutput
            
            // The panel reaches the models only through Items, and this array sets the order in
            // which they are listed.
            Items = new PropertyModelBase[] 
            {
                _tagsForInput,
                _copyCompartments,
                _copyStoredFeatures,
                _tagsForOutput,
            };
        }

        protected override void OperationChanged(string propertyName)
        {
            // propertyName is ignored, so any change on the operation refreshes all four models
            // from its current values.
            _tagsForInputAdapter.SelectedTags = Operation.TagsForInput;
            _copyCompartments.Value = Operation.CopyCompartments;
            _copyStoredFeatures.Value = Operation.CopyStoredFeatures;
            _tagsForOutputAdapter.SelectedTags = Operation.TagsForOutput;
        }
    }
}
