/*
 * Builds the settings panel for a grouping operation: a multi-select list of inputs and three
 * checkboxes. Edits in each UI model are pushed into the operation through handlers made by the
 * base class's Update helper. OperationChanged copies the operation's values back into the models.
 * An InputAdapter ties the input list to the operation's primary input port and is disposed
 * together with the view model.
 */
using System.Collections.Generic;
using System.ComponentModel;
using calnera.analysis.core;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysisoperations.grouping;
using Vision.Wpf.Controls;

namespace calnera.analysis.ui.generic.objects
{
    class GroupingViewModel : GenericViewModelBase<GroupingOperation>
    {
        #region Fields

        /// <summary>
        /// Created in InitializeProperties and released in DisposeManaged.
        /// </summary>
        InputAdapter m_inputAdapter;

        BooleanPropertyModel m_createAGroupPerInput, m_createAGroupPerTimePoint, m_createEmptyGroups;

        #endregion

        #region Constructor

        public GroupingViewModel(Experiment experiment, GroupingOperation operation) : base(experiment, operation)
        {
            // Runs after the base constructor, so Operation is already available when the property
            // models are seeded from it.
            InitializeProperties();
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();

            // Disposed after the base cleanup. The null check covers an adapter that was never
            // assigned.
            if (m_inputAdapter != null) m_inputAdapter.Dispose();
        }

        #endregion

        #region Methods


        /// <summary>
        /// Connects only the first input port and sets object colouring to multiclass.
        /// </summary>
        public override void InitializeOperation()
        {
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0]);
            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.MULTICLASS);

        }

        private void InitializeProperties()
        {
            MultipleOptionsPropertyModel<calnera.analysis.core.InputIdentifier> selectInputs = new MultipleOptionsPropertyModel<calnera.analysis.core.InputIdentifier>
            {
                Id = "Inputs",
                Name = "Inputs",
                OptionType = "Input",
                Description = "Select the objects to group.",
            };

            // SelectedInputs is seeded from Operation.Inputs so the list opens showing what the
            // operation already uses.
            m_inputAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), selectInputs)
            {
                SelectedInputs = Operation.Inputs
            };
            // The handler is tied to the "SelectedTypedOptions" property. It reads the selection
            // from the adapter rather than the model, so the operation receives inputs in the
            // adapter's form.
            selectInputs.PropertyChanged += Update("SelectedTypedOptions", e =>
            {
                Operation.Inputs = m_inputAdapter.SelectedInputs;
            });

            m_createAGroupPerInput = new BooleanPropertyModel()
            {
                Id = "CreateAGroupPerInput",
                Name = "Create one group per input",
                Value = Operation.CreateAGroupPerInput,
            };
            // This Update overload takes no property name, unlike the input-list handler above.
            m_createAGroupPerInput.PropertyChanged += Update(e =>
            {
                Operation.CreateAGroupPerInput = m_createAGroupPerInput.Value;
            });

            m_createAGroupPerTimePoint = new BooleanPropertyModel()
            {
                Id = "CreateAGroupPerTimePoint",
                Name = "Create one group per time point",
                Value = Operation.CreateAGroupPerTimePoint,
            };
            m_createAGroupPerTimePoint.PropertyChanged += Update(e =>
            {
                Operation.CreateAGroupPerTimePoint = m_createAGroupPerTimePoint.Value;
            });

            m_createEmptyGroups = new BooleanPropertyModel()
            {
                Id = "CreateEmptyGroups",
                Name = "Maintain empty groups",
                Value = Operation.CreateEmptyGroups,
            };
            m_createEmptyGroups.PropertyChanged += Update(e =>
            {
                Operation.CreateEmptyGroups = m_createEmptyGroups.Value;
            });

            Items = new List<PropertyModelBase>
                    {
                        selectInputs,
                        m_createAGroupPerInput, m_createAGroupPerTimePoint, m_createEmptyGroups
                    };
        }

        /// <summary>
        /// Refreshes all four models whatever propertyName says, so a change to any one operation
        /// setting resynchronises the whole panel.
        /// </summary>
        protected override void OperationChanged(string propertyName)
        {
            m_inputAdapter.SelectedInputs = Operation.Inputs;
            m_createAGroupPerInput.Value = Operation.CreateAGroupPerInput;
            m_createAGroupPerTimePoint.Value = Operation.CreateAGroupPerTimePoint;
            m_createEmptyGroups.Value = Operation.CreateEmptyGroups;
        }
        #endregion

    }
}
