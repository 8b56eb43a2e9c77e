/*
 * View model for the mesh export settings. It builds five property models (input selection, output
 * file, mesh quality, smoothing iterations, split by time point), and each one writes its value
 * back to the operation when its named property changes. OperationChanged works the other way and
 * pushes the operation's current values into the models. All models are handed to the tools
 * adapter, which is exposed as ToolModel. The input adapter links the first input port to the
 * input selection model, and both adapters are disposed together with the view model.
 */
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.utils;
using calnera.analysis.core;
using calnera.analysisoperations.store;
using analysis.operations.ui.Resources;
using calnera.analysis.ui;
using calnera.analysis;

namespace analysis.operations.ui.generic
{
    internal class MeshExportViewModel : calnera.analysis.ui.wpf.GenericViewModelBase<VolumeMeshExportOperation>
    {
        public MeshExportViewModel(Experiment experiment, VolumeMeshExportOperation operation)
            : base(experiment, operation)
        {
            // The tools adapter has to exist before InitializeProperties runs, because that method
            // adds all property models to it at the end.
            m_toolsAdapter = new ToolsAdapter();
            InitializeProperties();
        }

        public override calnera.analysis.ui.IToolsViewModel ToolModel
        {
            get { return m_toolsAdapter; }
        }

        protected override void DisposeManaged()
        {
            // The base is disposed first, then each adapter; the null checks cover the case where
            // InitializeProperties never assigned the input adapter.
            base.DisposeManaged();
            if (m_toolsAdapter != null)
            {
                m_toolsAdapter.Dispose();
            }
            if (m_inputAdapter != null)
            {
                m_inputAdapter.Dispose();
            }
        }

        public override void InitializeOperation()
        {
            // Only the first input port is used anywhere in this view model.
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);
            // A non-blank path set earlier is kept; only a null, empty or whitespace path receives
            // a default.
            if (string.IsNullOrWhiteSpace(Operation.FilePath))
            {
                // Any failure while resolving the default is swallowed, leaving FilePath as it
                // was.
                try
                {
                    // The default is resolved from the experiment's source document, the Results
                    // known path, the .obj extension and the localized postfix; Experiment may be
                    // null, and then a null document is passed.
                    Operation.FilePath = calnera.Browser.LocationService.ResolveDocumentRelatedFilePath(Experiment?.SourceDocument, calnera.browser.runtime.KnownPaths.Results, ".obj", ResourceStrings.MeshExport_ObjectFile_DefaultPostfix);
                }
                catch
                {
                }
            }
        }

        private void InitializeProperties()
        {
            // Each model below is first seeded from the operation and then subscribed, so that a
            // change of the named property copies the model value into the operation.
            m_inputs = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "InputPorts",
                Name = ResourceStrings.MeshExport_Inputs_Label,
                OptionType = "Input",
                Description = ResourceStrings.MeshExport_Inputs_Description
            };
            // The adapter connects the first port to the selection model; its SelectedInputs is
            // seeded from the port's ObjectTags before the change handler is attached.
            m_inputAdapter = new InputAdapter(Operation.InputPorts[0], m_inputs)
            {
                SelectedInputs = Operation.InputPorts[0].ObjectTags
            };
            m_inputs.PropertyChanged += Update("SelectedTypedOptions", e => Operation.InputPorts[0].SetConnection(m_inputAdapter.SelectedInputs, true));

            // Filter and IsExport set up a save dialog for Wavefront .obj files, and the
            // experiment's source document is handed to the model together with the current path.
            m_filePath = new FilePropertyModel
            {
                Id = "FilePath",
                Name = ResourceStrings.MeshExport_ObjectFile_Label,
                Description = ResourceStrings.MeshExport_ObjectFile_Description,
                Filter = "Wavefront File|*.obj",
                DefaultPostfix = ResourceStrings.MeshExport_ObjectFile_DefaultPostfix,
                Title = ResourceStrings.MeshExport_ObjectFile_Title,
                IsExport = true,
                Document = Experiment.SourceDocument,
                ValueAsString = Operation.FilePath
            };
            m_filePath.PropertyChanged += Update("ValueAsString", e => Operation.FilePath = m_filePath.ValueAsString);

            m_meshQuality = new OptionsPropertyModel<AnalysisMeshQuality>
            {
                Id = "MeshQuality",
                Name = Resources.ResourceStrings.MeshExport_MeshQuality_Label,
                Description = Resources.ResourceStrings.MeshExport_MeshQuality_Description,
                AvailableTypedOptions = MeshQualityItems,
                SelectedTypedOption = MeshQualityItems.FindMatchingOrFirst(Operation.MeshQuality)
            };
            m_meshQuality.PropertyChanged += Update("SelectedTypedOption", e => Operation.MeshQuality = m_meshQuality.SelectedTypedOption.Value);

            m_numSmoothingIterations = new IntegerPropertyModel
            {
                Id = "NumSmoothIterations",
                Name = ResourceStrings.MeshExport_NumSmoothings_Label,
                Description = ResourceStrings.MeshExport_NumSmoothings_Description,
                Minimum = 0,
                Maximum = 40,
                IsAdvanced = true,
                Value = Operation.NumSmoothIterations
            };
            m_numSmoothingIterations.PropertyChanged += Update("Value", e => Operation.NumSmoothIterations = m_numSmoothingIterations.Value);

            m_splitByTimePoint = new BooleanPropertyModel
            {
                Id = "SplitByTimepoint",
                Name = ResourceStrings.MeshExport_SplitByTimepoint_Label,
                Description = ResourceStrings.MeshExport_SplitByTimepoint_Description,
                IsAdvanced = true,
                Value = Operation.SplitByTimepoint
            };
            m_splitByTimePoint.PropertyChanged += Update("Value", e => Operation.SplitByTimepoint = m_splitByTimePoint.Value);

            // The models appear in this order, and the same array is what the tools adapter
            // receives.
            Items = new PropertyModelBase[] { m_inputs, m_filePath, m_meshQuality, m_numSmoothingIterations, m_splitByTimePoint };

            m_toolsAdapter.AddTools(Items);
        }

        protected override void OperationChanged(string propertyName)
        {
            // Every model is refreshed whatever propertyName says; a null FilePath is shown as an
            // empty string.
            m_inputAdapter.SelectedInputs = Operation.InputPorts[0].ObjectTags;
            m_filePath.ValueAsString = Operation.FilePath ?? string.Empty;
            m_meshQuality.SelectedTypedOption = MeshQualityItems.FindMatchingOrFirst(Operation.MeshQuality);
            m_numSmoothingIterations.Value = Operation.NumSmoothIterations;
            m_splitByTimePoint.Value = Operation.SplitByTimepoint;
        }

        private readonly ToolsAdapter m_toolsAdapter;
        private InputAdapter m_inputAdapter;
        private MultipleOptionsPropertyModel<InputIdentifier> m_inputs;
        private FilePropertyModel m_filePath;
        private OptionsPropertyModel<AnalysisMeshQuality> m_meshQuality;
        private IntegerPropertyModel m_numSmoothingIterations;
        private BooleanPropertyModel m_splitByTimePoint;

        /// <summary>
        /// Entries are ordered from very low to very high; the first one is the fallback used by
        /// FindMatchingOrFirst.
        /// </summary>
        private static readonly OptionItem<AnalysisMeshQuality>[] MeshQualityItems = new[]
        {
            new OptionItem<AnalysisMeshQuality>
            {
                Name = ResourceStrings.MeshExport_MeshQuality_VeryLow, Value = AnalysisMeshQuality.VeryLow
            },
            new OptionItem<AnalysisMeshQuality>
            {
                Name = ResourceStrings.MeshExport_MeshQuality_Low, Value = AnalysisMeshQuality.Low
            },
            new OptionItem<AnalysisMeshQuality>
            {
                Name = ResourceStrings.MeshExport_MeshQuality_Medium, Value = AnalysisMeshQuality.Medium
            },
            new OptionItem<AnalysisMeshQuality>
            {
                Name = ResourceStrings.MeshExport_MeshQuality_High, Value = AnalysisMeshQuality.High
            },
            new OptionItem<AnalysisMeshQuality>
            {
                Name = ResourceStrings.MeshExport_MeshQuality_VeryHigh, Value = AnalysisMeshQuality.VeryHigh
            },
        };
    }
}
