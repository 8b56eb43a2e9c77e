/*
 * Builds the settings panel for a trace-to-segment operation as four property models: input,
 * conversion mode, grouping, and keeping the largest component. Each model's PropertyChanged
 * handler writes the edited value into the operation. OperationChanged copies the operation's
 * values back into the models, so edits flow both ways. A preview and an input adapter are created
 * with the view model and disposed with it.
 */
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.tracing;
using calnera.analysis.tracing.traceToSegment;
using calnera.analysis.ui;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.utils;
using calnera.analysisui.preferences;

// using Vision.Wpf.Controls.Extensions; (no such namespace; nothing of it is used here)

namespace calnera.analysis.ui.tracing
{
	internal class TraceToSegmentViewModel : GenericViewModelBase<TraceToSegmentOperation>
	{
		/// <summary>
		/// The array order is the order the options are listed in; each name is the label for the
		/// enum value the operation stores.
		/// </summary>
		private static readonly OptionItem<ConversionModes>[] ConversionModeItems = new OptionItem<ConversionModes>[3]
		{
			new OptionItem<ConversionModes>{Name = "Trace object",Value = ConversionModes.TraceObject},
			new OptionItem<ConversionModes>{Name = "Cell body, neurite, spine", Value = ConversionModes.Default},
			new OptionItem<ConversionModes>{Name = "Cell body, combined neurite with spines", Value = ConversionModes.CellbodyAndNeuriteWithSpines}
		};

		/// <summary>
		/// Nullable because DisposeManaged disposes it through a null-conditional call.
		/// </summary>
		private Preview? m_preview;

		private MultipleOptionsPropertyModel<InputIdentifier> m_input;

		private OptionsPropertyModel<ConversionModes> m_conversionMode;

		private BooleanPropertyModel m_createGroups;

		private BooleanPropertyModel m_keepLargestConnectedComponentOnly;

		/// <summary>
		/// Links the operation's first input port to m_input, so the selection in the list and the
		/// port's connected object tags can be converted into each other.
		/// </summary>
		private InputAdapter m_inputAdapter;

		public override IPreviewViewModel? PreviewModel => m_preview;

		public TraceToSegmentViewModel(Experiment experiment, TraceToSegmentOperation operation) : base(experiment, operation)
		{
			// The preview is created before InitializeProperties, so PreviewModel returns it from
			// the start.
			m_preview = new Preview(experiment, operation);
			InitializeProperties();
		}

		protected override void DisposeManaged()
		{
			// The base class is cleaned up first; then the preview and the input adapter are
			// released.
			base.DisposeManaged();
			m_preview?.Dispose();
			m_inputAdapter?.Dispose();
		}

		public override void InitializeOperation()
		{
			// Connects the operation's first input port using the helper's defaults, then sets
			// object colouring on the operation's adapter to ColorInColor.
			SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);
			SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.ColorInColor);
		}


		private void InitializeProperties()
		{
			// MaximumNumberOfOptions = 1 restricts the operation to one source of traces at a
			// time.
			m_input = new MultipleOptionsPropertyModel<InputIdentifier>
			{
				Id = "InputPorts",
				Name = "Input",
				OptionType = "Input",
				Description = TracingUtil.ApplyTextWrapping("Select neuron or neurite traces of a preceding operation, e.g. \"Neuron Tracer\", \"Spine Tracer\" or \"Import Document Objects\", to be converted to segments."),
				MaximumNumberOfOptions = 1,
			};
			
			// The adapter starts from the port's current object tags, so the list opens showing
			// what is already connected.
			m_inputAdapter = new InputAdapter(Operation.InputPorts[0], m_input)
			{
				SelectedInputs = Operation.InputPorts[0].ObjectTags
			};

			// The handler from Update is tied to the "SelectedTypedOptions" name; it writes the
			// adapter's current selection into the port's connection.
			m_input.PropertyChanged += Update("SelectedTypedOptions", e => Operation.InputPorts[0].SetConnection(m_inputAdapter.SelectedInputs));

			m_conversionMode = new OptionsPropertyModel<ConversionModes>
			{
				Id = "ConversionMode",
				Name = "One segment per",
				Description = TracingUtil.ApplyTextWrapping("Create one segment for each trace object.\r\nCreate one segment per trace component (cell body, neurites, spines).\r\nCreate one segment per cellbody and one segment for each neurite together with its associated spines."),
				AvailableTypedOptions = ConversionModeItems,
				SelectedTypedOption = ConversionModeItems.FindMatchingOrFirst(Operation.ConversionMode),
			};

			// Only the enum Value of the chosen item goes to the operation; the label stays in the
			// view model.
			m_conversionMode.PropertyChanged += Update("SelectedTypedOption", e => Operation.ConversionMode = m_conversionMode.SelectedTypedOption.Value);

			m_createGroups = new BooleanPropertyModel
			{
				Id = "CreateGroups",
				Name = "Create groups",
				Description = TracingUtil.ApplyTextWrapping("Group the segments per original trace.Resulting segments are only grouped, if there is more than one segment per trace."),
				Value = Operation.CreateGroups,
			};

			m_createGroups.PropertyChanged += Update("Value", e => Operation.CreateGroups = m_createGroups.Value);

			m_keepLargestConnectedComponentOnly = new BooleanPropertyModel
			{
				Id = "KeepLargestConnectedComponentOnly",
				Name = "Keep largest connected component only",
				Description = TracingUtil.ApplyTextWrapping("If enabled, only the largest connected component of each segment is kept. This is useful to remove small artifacts from the segmentation."),
				IsAdvanced = true,
				IsVisible = AnalysisUIPreferences.ShowExperimentalOperationSettings,
				Value = Operation.KeepLargestConnectedComponentOnly,
			};

			m_keepLargestConnectedComponentOnly.PropertyChanged += Update("Value", e => Operation.KeepLargestConnectedComponentOnly = m_keepLargestConnectedComponentOnly.Value);

			// Collects the four models in this order.
			Items = [
				m_input,
				m_conversionMode,
				m_createGroups,
				m_keepLargestConnectedComponentOnly];
		}

		/// <summary>
		/// propertyName is not examined: every change refreshes all four models from the operation,
		/// including the input selection through the adapter.
		/// </summary>
		protected override void OperationChanged(string propertyName)
		{
			m_inputAdapter.SelectedInputs = Operation.InputPorts[0].ObjectTags;
			m_conversionMode.SelectedTypedOption = ConversionModeItems.FindMatchingOrFirst(Operation.ConversionMode);
			m_createGroups.Value = Operation.CreateGroups;
			m_keepLargestConnectedComponentOnly.Value = Operation.KeepLargestConnectedComponentOnly;
		}
	}
}
