/*
 * Keeps an InputSelectionModel and an InputPort in step in both directions. The constructor sets
 * the input count limits and the icon resolver. It then loads the port's available inputs, copies
 * the port's current connections into the model, and subscribes to the model, the operation, the
 * pipeline and the preferences. Edits to the model's list are written back to the port with
 * SetConnection. Operation property changes re-read the port's connections into the model. Dispose
 * detaches every handler that the constructor attached.
 */
using System;
using System.ComponentModel;
using System.Linq;

using calnera.analysis.core;
using calnera.analysisui.preferences;

namespace calnera.analysisui.settings
{
    public partial class InputSelectionModelAdapter
    {
        private readonly InputSelectionModel m_model;
        private readonly InputPort m_inputPort;
        private readonly Operation m_operation;
        private readonly Pipeline m_pipeline;

        public InputSelectionModelAdapter(InputSelectionModel model, InputPort input, bool allowMultiSelection)
        {
            m_model = model ?? throw new ArgumentNullException("model");
            m_inputPort = input ?? throw new ArgumentNullException("input");
            // The owning operation and its pipeline are required, because their events drive later
            // refreshes.
            m_operation = input.Owner ?? throw new NullReferenceException("Operation missing.");
            m_pipeline = m_operation.Pipeline ?? throw new NullReferenceException("Pipeline missing.");

            // Any MustBeConnected value other than false requires at least one selected input.
            model.MinimumNumberOfInputs = input.MustBeConnected != false ? 1 : 0; // treat as inputs as MustBeConnected, even though that is normally handled at the operation level
            // With multi-selection, int.MaxValue leaves the count effectively unbounded. Without
            // it, only one input is allowed.
            model.MaximumNumberOfInputs = allowMultiSelection ? int.MaxValue : 1;
            model.InputImageResolver = inpt => InputSelectionModelExtensions.GetImage(m_inputPort, inpt);

            // This must run first: UpdateInputs resolves each port id by matching its Id against
            // AvailableInputs, and an empty list would resolve every entry to null.
            model.UpdateAvailableInputsFromPort(m_inputPort);
            UpdateInputsInModel();

            // Handlers are attached only after the initial fill, so the Reset raised by
            // UpdateInputs is not written back to the port.
            m_model.Inputs.ListChanged += OnModelChanged;
            m_operation.PropertyChanged += OnOperationPropertyChanged;
            m_pipeline.Changed += OnPipelineChanged;
            m_pipeline.ConnectionChanged += OnPipelineConnectionChanged;
            m_pipeline.OperationRenamed += OnOperationRenamed;

            // This event is static, so the adapter stays referenced until Dispose removes the
            // handler.
            AnalysisUIPreferences.PropertyChanged += AnalysisUIPreferences_PropertyChanged;
        }

        public void Dispose()
        {
            m_model.Inputs.ListChanged -= OnModelChanged;
            m_operation.PropertyChanged -= OnOperationPropertyChanged;
            m_pipeline.Changed -= OnPipelineChanged;
            m_pipeline.ConnectionChanged -= OnPipelineConnectionChanged;
            m_pipeline.OperationRenamed -= OnOperationRenamed;

            AnalysisUIPreferences.PropertyChanged -= AnalysisUIPreferences_PropertyChanged;
        }

        private void UpdateInputsInModel()
        {
            InputId[] inputs;
            // Voxel ports keep their connections as channels and object ports keep them as object
            // tags. Any other storage type throws.
            switch (m_inputPort.StorageType)
            {
                case StorageType.Voxel:
                    inputs = m_inputPort.Channels;
                    break;
                case StorageType.Object:
                    inputs = m_inputPort.ObjectTags;
                    break;
                default:
                    throw new NotImplementedException($"Unknown type: {m_inputPort.StorageType}");
            }
            m_model.UpdateInputs(inputs);
        }

        private void OnModelChanged(object sender, ListChangedEventArgs e)
        {
            switch (m_inputPort.StorageType)
            {
                case StorageType.Voxel:
                    // Any list change, including item edits, replaces the port's whole connection
                    // with the model's current selection, kept in order.
                    m_inputPort.SetConnection(m_model.Inputs.Select(item => (InputId)item.Input).ToArray(), true);
                    break;
                case StorageType.Object:
                    m_inputPort.SetConnection(m_model.Inputs.Select(item => (InputId)item.Input).ToArray(), true);
                    break;
                default:
                    throw new NotImplementedException($"Unknown type: {m_inputPort.StorageType}");
            }
        }

        private void OnPipelineConnectionChanged(object sender, EventArgs e)
        {
            OnPipelineChanged(null, null);
        }

        private void OnOperationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any operation property change triggers a full re-read of the port's connections,
            // handed to BrowserUI.RunUI instead of running inline.
            BrowserUI.RunUI(UpdateInputsInModel);
        }


        private void AnalysisUIPreferences_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the extended channel selection preference matters here.
            if (e.PropertyName == nameof(AnalysisUIPreferences.ExtendedChannelSelection))
            {
                m_model.ExtendedSelectionModeChanged();
            }
        }
    }
}
