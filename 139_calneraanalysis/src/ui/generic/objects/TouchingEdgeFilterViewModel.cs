/*
 * Builds the settings panel for a filter that handles objects touching the image border: an input
 * selector, a group label, and six checkboxes, one for each of the X, Y and Z edges. Each checkbox
 * starts from the matching operation flag and writes back through an Update-wrapped handler.
 * OperationChanged copies the input tags and all six flags back into the UI. No preview or tools
 * model is set up here, and DisposeManaged releases only the input adapter after the base cleanup.
 */
using System.ComponentModel;
// using calnera.Image.Image.Metadata.Extarct; (no such namespace; nothing of it is used here)
using calnera.analysis.core;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysisoperations.filter;
// using ShareUI.CS.Utils; (no such namespace; nothing of it is used here)

namespace calnera.analysis.ui.generic.objects
{
    class TouchingEdgeFilterViewModel : GenericViewModelBase<TouchingEdgeFilterOperation>
    {

        #region Members

        /// <summary>
        /// Links the primary input port to the selector; created in InitializeProperties and
        /// disposed in DisposeManaged.
        /// </summary>
        private InputAdapter m_inputAdapter;

        /// <summary>
        /// Each checkbox is kept as a field so that OperationChanged can refresh it from the
        /// operation.
        /// </summary>
        private BooleanPropertyModel m_isLeftActive;
        private BooleanPropertyModel m_isRightActive;
        private BooleanPropertyModel m_isTopActive;
        private BooleanPropertyModel m_isBottomActive;
        private BooleanPropertyModel m_isFirstPlaneActive;
        private BooleanPropertyModel m_isLastPlaneActive;

        #endregion

        public TouchingEdgeFilterViewModel(Experiment experiment, TouchingEdgeFilterOperation operation)
            : base(experiment, operation)
        {
            InitializeProperties();
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();

            m_inputAdapter?.Dispose();
        }

        public override void InitializeOperation()
        {
            // Connects the first input port with arguments 1 and 0, then sets the object color
            // mode to ORIGINAL.
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);

            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.ORIGINAL);
        }

        private void InitializeProperties()
        {
            // No MaximumNumberOfOptions is set, unlike the split and region-growing selectors, so
            // the model's default limit applies.
            var inputProperty = new MultipleOptionsPropertyModel<InputIdentifier>()
            {
                Id = "InputPorts",
                Name = "Input",
                Description = "Select objects to filter.",
            };

            m_inputAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), inputProperty)
            {
                SelectedInputs = Operation.GetPrimaryInputPort().ObjectTags
            };

            // Runs on SelectedTypedOptions changes and reconnects the primary port to the
            // adapter's current selection.
            inputProperty.PropertyChanged += Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions), e =>
            {
                Operation.GetPrimaryInputPort().SetConnection(m_inputAdapter.SelectedInputs);
            });

            // The separator only labels the edge checkboxes that follow; it has no handler and
            // OperationChanged does not touch it.
            var separator = new SeparatorModel()
            {
                Id = "Edges",
                Name = "Edges to handle",
                ShowSeparator = false,
            };

            // Id comes from nameof of the operation property, so renaming that property changes
            // the Id along with it.
            m_isLeftActive = new BooleanPropertyModel()
            {
                Id = nameof(TouchingEdgeFilterOperation.IsLeftActive),
                Name = "X Left",
                Value = Operation.IsLeftActive,
            };
            m_isLeftActive.PropertyChanged += Update(e =>
            {
                Operation.IsLeftActive = m_isLeftActive.Value;
            });

            m_isRightActive = new BooleanPropertyModel()
            {
                Id = nameof(TouchingEdgeFilterOperation.IsRightActive),
                Name = "X Right",
                Value = Operation.IsRightActive,
            };
            m_isRightActive.PropertyChanged += Update(e =>
            {
                Operation.IsRightActive = m_isRightActive.Value;
            });

            m_isTopActive = new BooleanPropertyModel()
            {
                Id = nameof(TouchingEdgeFilterOperation.IsTopActive),
                Name = "Y Top",
                Value = Operation.IsTopActive,
            };
            m_isTopActive.PropertyChanged += Update(e =>
            {
                Operation.IsTopActive = m_isTopActive.Value;
            });

            m_isBottomActive = new BooleanPropertyModel()
            {
                Id = nameof(TouchingEdgeFilterOperation.IsBottomActive),
                Name = "Y Bottom",
                Value = Operation.IsBottomActive,
            };
            m_isBottomActive.PropertyChanged += Update(e =>
            {
                Operation.IsBottomActive = m_isBottomActive.Value;
            });

            // The first and last planes are labelled Z Top and Z Bottom, so the labels do not
            // match the property names; use the Id to map a checkbox to its flag.
            m_isFirstPlaneActive = new BooleanPropertyModel()
            {
                Id = nameof(TouchingEdgeFilterOperation.IsFirstPlaneActive),
                Name = "Z Top",
                Value = Operation.IsFirstPlaneActive,
            };
            m_isFirstPlaneActive.PropertyChanged += Update(e =>
            {
                Operation.IsFirstPlaneActive = m_isFirstPlaneActive.Value;
            });

            m_isLastPlaneActive = new BooleanPropertyModel()
            {
                Id = nameof(TouchingEdgeFilterOperation.IsLastPlaneActive),
                Name = "Z Bottom",
                Value = Operation.IsLastPlaneActive,
            };
            m_isLastPlaneActive.PropertyChanged += Update(e =>
            {
                Operation.IsLastPlaneActive = m_isLastPlaneActive.Value;
            });

            // The order sets the panel layout: the selector, the group label, then the X, Y and Z
            // checkboxes in pairs.
            Items = new PropertyModelBase[]
            {
                inputProperty,
                separator,
                m_isLeftActive,
                m_isRightActive,
                m_isTopActive,
                m_isBottomActive,
                m_isFirstPlaneActive,
                m_isLastPlaneActive,
            };
        }

        protected override void OperationChanged(string propertyName)
        {
            // propertyName is ignored: the input selection and all six flags are reread on any
            // change.
            m_inputAdapter.SelectedInputs = Operation.GetPrimaryInputPort().ObjectTags;

            m_isLeftActive.Value = Operation.IsLeftActive;
            m_isRightActive.Value = Operation.IsRightActive;
            m_isTopActive.Value = Operation.IsTopActive;
            m_isBottomActive.Value = Operation.IsBottomActive;
            m_isFirstPlaneActive.Value = Operation.IsFirstPlaneActive;
            m_isLastPlaneActive.Value = Operation.IsLastPlaneActive;
        }
    }
}
