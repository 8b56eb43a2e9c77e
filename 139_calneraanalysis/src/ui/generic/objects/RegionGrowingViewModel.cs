/*
 * Builds the settings panel, preview and tools for a region-growing operation: a one-choice seed
 * selector followed by the properties an IRegionGrowingViewModel helper supplies. The helper
 * receives the operation, the preview, the layout container and the Update wrapper, so its
 * properties write back to the operation the same way the seed selector does. OperationChanged
 * refreshes the seed selection and then forwards the change to the helper. InitializeOperation
 * connects both input ports and, when the primary input has an extent, sets distance and threshold
 * defaults derived from it.
 */
using System.Linq;
// using calnera.Image.Image.Metadata.Extarct; (no such namespace; nothing of it is used here)
// using calnera.AnalysisOperations.Objects.BrightSpotTracking.ui; (no such namespace; nothing of it is used here)
using calnera.analysis.core;
using calnera.analysis.preview;
// using calnera.analysis.profiling; (no such namespace; nothing of it is used here)
using calnera.analysis.seededsegmentation.operations;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
// using ShareUI.CS.Utils; (no such namespace; nothing of it is used here)

namespace calnera.analysis.ui.generic.objects
{
    class RegionGrowingViewModel : GenericViewModelBase<RegionGrowingOperation>
    {

        private Preview m_preview;
        private ToolsAdapter m_toolsAdapter;

        private InputAdapter m_inputAdapter;
        private IRegionGrowingViewModel m_regionGrowingViewModel;

        public override IPreviewViewModel PreviewModel => m_preview;
        public override IToolsViewModel ToolModel => m_toolsAdapter;

        public RegionGrowingViewModel(Experiment experiment, RegionGrowingOperation operation)
            : base(experiment, operation)
        {
            m_preview = new Preview(experiment, operation);
            // The tools adapter and the helper must exist before InitializeProperties, which calls
            // AddTools and the helper's InitializeProperties.
            m_toolsAdapter = new ToolsAdapter();
            m_regionGrowingViewModel = new IRegionGrowingViewModel();

            InitializeProperties();
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();

            m_preview?.Dispose();
            m_toolsAdapter?.Dispose();
            m_inputAdapter?.Dispose();
            m_regionGrowingViewModel?.Dispose();
        }

        public override void InitializeOperation()
        {
            // The first and second input ports are connected with the same arguments.
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[1], 1, 0);

            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.ORIGINAL);

            var extent = Operation.GetPrimaryInputPort().Extent;
            // Without an extent, MaximumDistance and Threshold keep their current values.
            if (extent is not null)
            {
                // The default distance is scaled by the smallest pixel size; for example, a
                // default of 5 with a smallest pixel size of 0.2 gives 1.0.
                Operation.MaximumDistance = IRegionGrowingViewModel.DefaultMaximumDistance * extent.PixelSize.Minimum;
                Operation.Threshold = IRegionGrowingViewModel.DefaultThreshold(extent);
            }
        }

        private void InitializeProperties()
        {
            var inputProperty = new MultipleOptionsPropertyModel<InputIdentifier>()
            {
                Id = "InputPorts",
                Name = "Seeds",
                Description = "Select the input seeds.",
                MaximumNumberOfOptions = 1,
            };

            m_inputAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), inputProperty)
            {
                SelectedInputs = Operation.GetPrimaryInputPort().ObjectTags
            };

            inputProperty.PropertyChanged += Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions), e =>
            {
                // Runs on SelectedTypedOptions changes and reconnects the primary port to the
                // adapter's current seed selection.
                Operation.GetPrimaryInputPort().SetConnection(m_inputAdapter.SelectedInputs);
            });

            // Concat keeps the seed selector first and the helper's properties after it, and
            // ToArray builds the final list.
            Items = new[] { inputProperty }.Concat(
                m_regionGrowingViewModel.InitializeProperties(
                    Operation,
                    m_preview,
                    PropertyViewLayoutContainer,
                    Update
                    )).ToArray();

            // AddTools reads the full Items array, so it has to run after Items is assigned.
            m_toolsAdapter.AddTools(Items);
        }

        protected override void OperationChanged(string propertyName)
        {
            m_inputAdapter.SelectedInputs = Operation.GetPrimaryInputPort().ObjectTags;

            // propertyName is passed on, so the helper receives the name of the property that
            // changed.
            m_regionGrowingViewModel.OperationChanged(Operation, propertyName);
        }
    }
}
