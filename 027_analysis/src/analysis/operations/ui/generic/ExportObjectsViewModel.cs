/*
 * Provides the settings view model for an operation that exports objects to an Excel file. It
 * builds five property models: inputs, file path, export mode, features and details. Their change
 * handlers write edits into the operation, and OperationChanged copies the operation's state back
 * into the models, so values flow both ways. The features and details fields are read-only
 * summaries, edited only through a selection dialog, that show how many entries are selected and
 * how many are unknown to the feature registry. The view model subscribes to the registry's change
 * event on construction and unsubscribes on disposal.
 */
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;
using calnera.analysisoperations.store;
using calnera;
using static calnera.Browser;
using calnera.browser.runtime;
using calnera.objectstore.features;
using calnera.objectstoreui.features;
using ExcelExport.Exporter;
using System.ComponentModel;
using System.Linq;

namespace analysis.operations.ui.generic
{
    class ExportObjectsViewModel : GenericViewModelBase<ExportObjectOperation>
    {
        #region Members

        /// <summary>
        /// Links input port 0 with m_inputs. It is created in InitializeProperties and disposed in
        /// DisposeManaged.
        /// </summary>
        InputAdapter m_inputAdapter;

        MultipleOptionsPropertyModel<calnera.analysis.core.InputIdentifier> m_inputs;
        FilePropertyModel m_filePath;
        OptionsPropertyModel<ObjectExportMode> m_mode;
        StringPropertyModel m_features;
        StringPropertyModel m_details;

        ToolsAdapter m_toolsAdapter;

        #endregion

        #region Constructor

        public ExportObjectsViewModel(Experiment experiment, ExportObjectOperation operation)
            : base(experiment, operation)
        {
            // Must exist before InitializeProperties runs, because that method ends by adding
            // every item's tools to this adapter.
            m_toolsAdapter = new();

            InitializeProperties();

            // Subscribed only after the property models exist, because the handler calls
            // UpdateFeatureSummary, which writes to m_features and m_details.
            FeatureRegistry.Instance.FeaturesChanged += OnFeaturesChanged;
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();

            m_inputAdapter?.Dispose();

            m_toolsAdapter?.Dispose();

            // Without this, the static registry instance would keep a reference to this view model
            // and keep calling it after disposal.
            FeatureRegistry.Instance.FeaturesChanged -= OnFeaturesChanged;
        }

        #endregion

        #region Public

        public override IToolsViewModel ToolModel => m_toolsAdapter;

        /// <inheritdoc/>
        public override void InitializeOperation()
        {
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);

            // A default path is computed only when none is set, so a path the user already chose
            // is kept.
            if (string.IsNullOrWhiteSpace(Operation.FilePath))
            {
                // Any exception while resolving the default leaves FilePath as it was.
                try
                {
                    Operation.FilePath = LocationService.ResolveDocumentRelatedFilePath(
                      Experiment?.SourceDocument,
                      KnownPaths.Results,
                      ExcelXmlExporter.Extension,
                      Resources.ResourceStrings.ExportObjects_FilePath_DefaultPostfix);
                }
                catch { }
            }
        }

        void OnFeaturesChanged(object sender, System.EventArgs e)
        {
            // Re-notifies the operation's properties and recounts missing features, because
            // registering or removing features changes which selected references resolve.
            BrowserUI.RunUI(() =>
            {
                Operation.NotifyPropertiesChanged();

                UpdateFeatureSummary();
            });
        }

        #endregion

        #region Protected

        /// <summary>
        /// The property name is ignored: every operation change refreshes all five fields from the
        /// operation.
        /// </summary>
        protected override void OperationChanged(string propertyName)
        {
            // Adopts the port's current tags, so a connection changed elsewhere shows up in the
            // input list.
            m_inputAdapter.SelectedInputs = Operation.InputPorts[0].ObjectTags;

            // A null path is shown as an empty string.
            m_filePath.ValueAsString = Operation.FilePath ?? string.Empty;

            m_mode.SelectedTypedOption = ModeItems.FindMatchingOrFirst(Operation.Mode);

            UpdateFeatureSummary();

            // Recomputed here as well, because Mode may be changed on the operation rather than
            // through m_mode.
            m_details.IsEnabled = HasDetails();
        }

        #endregion

        #region Private

        void InitializeProperties()
        {
            m_inputs = new MultipleOptionsPropertyModel<calnera.analysis.core.InputIdentifier>()
            {
                Id = "InputPorts",
                Name = Resources.ResourceStrings.ExportObjects_Input_Label,
                OptionType = "Input",
                Description = Resources.ResourceStrings.ExportObjects_Input_Description,
            };
            // Starts from the port's current object tags so the list opens with the existing
            // connection selected.
            m_inputAdapter = new(Operation.InputPorts[0], m_inputs)
            {
                SelectedInputs = Operation.InputPorts[0].ObjectTags
            };
            m_inputs.PropertyChanged += Update("SelectedOptions", e =>
            {
                // Pushes the UI selection back onto input port 0.
                Operation.InputPorts[0].SetConnection(m_inputAdapter.SelectedInputs, true);
            });

            m_filePath = new()
            {
                Id = "FilePath",
                Name = Resources.ResourceStrings.ExportObjects_FilePath_Label,
                Description = Resources.ResourceStrings.ExportObjects_FilePath_Description,
                Filter = FilePropertyModel.ExcelFilter,
                DefaultPostfix = Resources.ResourceStrings.ExportObjects_FilePath_DefaultPostfix,
                Title = Resources.ResourceStrings.ExportObjects_FilePath_DialogTitle,
                IsExport = true,
                Document = Experiment.SourceDocument,
                ValueAsString = Operation.FilePath,
            };
            m_filePath.PropertyChanged += Update("ValueAsString", e =>
            {
                Operation.FilePath = m_filePath.ValueAsString;
            });

            m_mode = new()
            {
                Id = "Mode",
                Name = Resources.ResourceStrings.ExportObjects_Mode_Label,
                Description = Resources.ResourceStrings.ExportObjects_Mode_Description,

                AvailableTypedOptions = ModeItems,
                SelectedTypedOption = ModeItems.FindMatchingOrFirst(Operation.Mode),
            };
            // m_details is assigned further down, which works because this handler only runs on
            // later changes, after InitializeProperties has finished.
            m_mode.PropertyChanged += Update("SelectedTypedOption", e =>
            {
                Operation.Mode = m_mode.SelectedTypedOption.Value;

                m_details.IsEnabled = HasDetails();
            });

            // Read-only text. The selection can only be changed through the dialog tool, which
            // writes Operation.Features.
            m_features = new()
            {
                Id = "Features",
                Name = Resources.ResourceStrings.ExportObjects_Features_Label,
                Description = Resources.ResourceStrings.ExportObjects_Features_Description,
                IsReadOnly = true,
                ValueAsString = string.Empty,
                Tools =
                [
                    ActionBasedToolModelFactory.CreateOpenDialogTool(
                        OpenSelectFeaturesDialog,
                        Resources.ResourceStrings.ExportObjects_FeaturesTool_Description,
                        true)
                ]
            };

            m_details = new()
            {
                Id = "Details",
                Name = Resources.ResourceStrings.ExportObjects_Details_Label,
                Description = Resources.ResourceStrings.ExportObjects_Details_Description,
                IsReadOnly = true,
                ValueAsString = string.Empty,
                IsEnabled = HasDetails(),
                Tools =
                [
                    ActionBasedToolModelFactory.CreateOpenDialogTool(
                        OpenSelectDetailsDialog,
                        Resources.ResourceStrings.ExportObjects_DetailsTool_Description,
                        true)
                ]
            };

            // Fills both summaries once so the fields show counts before any change event arrives.
            UpdateFeatureSummary();

            Items = [
                    m_inputs,
                    m_filePath,
                    m_mode,
                    m_features,
                    m_details,
            ];

            // Registers the tools of all five items with the adapter exposed as ToolModel.
            m_toolsAdapter.AddTools(Items);
        }

        void UpdateFeatureSummary()
        {
            if (Operation == null)
            {
                return;
            }
            // Summaries are not recomputed once the operation's state has reached Finished or any
            // later state in the enum order.
            if (Operation.Adapter.State >= calnera.analysis.core.OperationState.Finished)
            {
                return;
            }

            // Features
            FeatureValueReference[] missingFeatureNames = [];
            // A reference counts as missing when the registry returns no descriptor for its
            // FeatureId.
            bool isFeatureMissing(FeatureValueReference feat) => FeatureRegistry.Instance.GetFeatureDescriptor(feat.FeatureId) == null;
            // A null or empty selection skips the filter, so no feature counts as missing.
            if (Operation.Features?.Length > 0)
            {
                missingFeatureNames = [.. Operation.Features.Where(isFeatureMissing)];
            }
            m_features.ValueAsString = GetFeaturesAsText(Operation.Features, missingFeatureNames);

            // Details
            FeatureValueReference[] missingDetailNames = [];
            if (Operation.Details?.Length > 0)
            {
                missingDetailNames = [.. Operation.Details.Where(isFeatureMissing)];
            }
            m_details.ValueAsString = GetFeaturesAsText(Operation.Details, missingDetailNames);
            }

            /// <summary>
            /// Chooses the format by the missing count. With 5 selected and 2 missing, the
            /// "missing" format gets 5 and 2. With none missing, only the count 5 is used. A null
            /// selection counts as 0.
            /// </summary>
            string GetFeaturesAsText(FeatureValueReference[] selection, FeatureValueReference[] missingFeatures = null)
        {
            int numberOfFeatures = selection == null ? 0 : selection.Length;
            int numberOfMissingFeatures = missingFeatures == null ? 0 : missingFeatures.Length;

            if (numberOfMissingFeatures > 0)
            {
                return string.Format(Resources.ResourceStrings.ExportObjects_FeaturesSelectedMissing, numberOfFeatures, numberOfMissingFeatures);
            }
            else
            {
                return string.Format(Resources.ResourceStrings.ExportObjects_FeaturesSelected, numberOfFeatures);
            }
        }

        /// <summary>
        /// True only for the two master-details modes, the last two entries of ModeItems. It
        /// controls whether the details field is enabled.
        /// </summary>
        bool HasDetails()
        {
            return Operation.Mode == ObjectExportMode.MasterDetails || Operation.Mode == ObjectExportMode.MasterSingleDetails;
        }

        /// <summary>
        /// Opens a feature tree pre-checked with the current features. Only OK replaces
        /// Operation.Features, and any other result leaves it unchanged. The dialog is disposed
        /// when the method returns.
        /// </summary>
        void OpenSelectFeaturesDialog()
        {
            using var dialog = new MultiFeatureSelectionDialog();

            // Limits the tree to the experiment's result storage scope and to features flagged for
            // export.
            var treeFilter = new FeatureTreeViewFilter() { ScopeDescription = Experiment.GetResultStorageScopeDescription(), ExportFeatures = true };
            dialog.FeatureTreeView.Initialize(treeFilter);

            dialog.FeatureTreeView.AddSelection(Operation.Features);

            if (BrowserUI.WindowManager.showDialog(dialog) == System.Windows.Forms.DialogResult.OK)
            {
                Operation.Features = dialog.FeatureTreeView.GetSelection();
            }
        }

        /// <summary>
        /// Same flow as OpenSelectFeaturesDialog, but it reads and writes Operation.Details.
        /// </summary>
        void OpenSelectDetailsDialog()
        {
            using var dialog = new MultiFeatureSelectionDialog();

            var treeFilter = new FeatureTreeViewFilter() { ScopeDescription = Experiment.GetResultStorageScopeDescription(), ExportFeatures = true };
            dialog.FeatureTreeView.Initialize(treeFilter);

            dialog.FeatureTreeView.AddSelection(Operation.Details);

            if (BrowserUI.WindowManager.showDialog(dialog) == System.Windows.Forms.DialogResult.OK)
            {
                Operation.Details = dialog.FeatureTreeView.GetSelection();
            }
        }

        #endregion

        /// <summary>
        /// Lists the choices offered by m_mode in this display order, each pairing a localized
        /// label with its ObjectExportMode value.
        /// </summary>
        static readonly OptionItem<ObjectExportMode>[] ModeItems =
            [
                new() { Name = Resources.ResourceStrings.ExportObjects_Mode_SingleTable, Value = ObjectExportMode.SingleTable },
                new() { Name = Resources.ResourceStrings.ExportObjects_Mode_SingleTableWithSummary, Value = ObjectExportMode.SingleTableWidthSummary },
                new() { Name = Resources.ResourceStrings.ExportObjects_Mode_SummaryOnly, Value = ObjectExportMode.SummaryOnly },
                new() { Name = Resources.ResourceStrings.ExportObjects_Mode_TrackOverTime, Value = ObjectExportMode.Tracks },
                new() { Name = Resources.ResourceStrings.ExportObjects_Mode_TrackOverTimeInSeconds, Value = ObjectExportMode.TracksInSeconds },
                new() { Name = Resources.ResourceStrings.ExportObjects_Mode_MasterDetailsReport, Value = ObjectExportMode.MasterDetails },
                new() { Name = Resources.ResourceStrings.ExportObjects_Mode_MasterDetailsReportSingleTable, Value = ObjectExportMode.MasterSingleDetails },
            ];
    }
}
