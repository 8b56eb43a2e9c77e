/*
 * Builds and runs the settings panel of a spine tracing operation, binding the method choice, the
 * four input ports and the tracing parameters to property models. Model edits are written into the
 * operation by handlers passed through Update, and OperationChanged copies the operation's state
 * back into every model, including visibility and the channel label, which depend on the method.
 * The reset button's default state is recomputed on each operation PropertyChanged by comparing
 * current values with a fresh default settings object. Port 0 carries traces, port 1 the image
 * channel, port 2 spine segments and port 3 the probability map.
 */
using System.ComponentModel;
using System.Linq;

using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.tracing;
using calnera.analysis.tracing.spineTracer;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;
using calnera.objectstore.styles;

namespace calnera.analysis.ui.tracing.spineTracer
{
    /// <summary>
    /// View model for a SpineTracer operation; it supplies the preview, the tool list and the
    /// ordered property items of the settings panel, and owns the adapters it disposes.
    /// </summary>
    internal class SpineTracerViewModel : GenericViewModelBase<SpineTracer>
    {
        #region Static Fields

        /// <summary>
        /// Display labels paired with each SpineTracingMethods value; used for the method selector
        /// and to map the operation's current method back to an entry in InitializeProperties and
        /// OperationChanged.
        /// </summary>
        private static readonly OptionItem<SpineTracingMethods>[] SpineTracingOptions =
        [
            new()
            {
                Name = "AI-assisted",
                Value = SpineTracingMethods.AiAssisted
            },
            new()
            {
                Name = "Use Segments",
                Value = SpineTracingMethods.UseSpineObject
            },
            new()
            {
                Name = "Use Probability Map",
                Value = SpineTracingMethods.UseProbabilityMap
            }
        ];

        #endregion

        #region Fields

        /// <summary>
        /// Backs the reset tool on the parameter separator; its IsDefault is refreshed by
        /// UpdateResetParametersButton.
        /// </summary>
        private IResettable? m_parameterResettable;

        private Preview? m_preview;

        private ToolsAdapter? m_toolsAdapter;

        #endregion

        #region Properties

        /// <summary>
        /// Property models shown in the panel; all are created in InitializeProperties and the
        /// methods it calls, which is why later code uses the null-forgiving operator on them.
        /// </summary>
        private OptionsPropertyModel<SpineTracingMethods>? m_method;

        private MultipleOptionsPropertyModel<InputIdentifier>? m_traces;

        private MultipleOptionsPropertyModel<ChannelIdentifierWithComponent>? m_spineChannel;

        private MultipleOptionsPropertyModel<InputIdentifier>? m_spines;

        private MultipleOptionsPropertyModel<ChannelIdentifierWithComponent>? m_probabilityChannel;

        private KernelPropertyModel? m_maxSpineLength;

        private PercentagePropertyModel? m_headThreshold;

        /// <summary>
        /// Header of the head size filter; its visibility follows the same method rule as the
        /// filter range itself.
        /// </summary>
        private SeparatorModel? m_headSizeFilterRangeSeparator;

        private UnitRangeSettingPropertyModel? m_headSizeFilterRange;

        private PercentagePropertyModel? m_maxOverlap;

        #endregion

        #region Fields

        /// <summary>
        /// Adapters that bind a property model to an input port; each is created next to its model
        /// and disposed in DisposeManaged.
        /// </summary>
        private InputAdapter? m_tracesAdapter;

        private ChannelWithComponentAdapter? m_spineChannelAdapter;

        private InputAdapter? m_spinesAdapter;

        private ChannelWithComponentAdapter? m_probabilityChannelAdapter;

        /// <summary>
        /// Links the max spine length model with port 1; created last in InitializeProperties, once
        /// m_maxSpineLength exists.
        /// </summary>
        private KernelAdapter? m_kernelAdapter;

        #endregion

        #region Public Properties

        /// <summary>
        /// Set in the constructor, so it is not null once construction has finished.
        /// </summary>
        public override IPreviewViewModel PreviewModel => m_preview!;

        public override IToolsViewModel ToolModel => m_toolsAdapter!;

        #endregion

        #region Constructor

        public SpineTracerViewModel(Experiment experiment, SpineTracer operation)
            : base(experiment, operation)
        {
            // Output objects are colored by connected component index.
            m_preview = new Preview(experiment, operation)
            {
                OutputColor = new DynamicColoringOptions
                {
                    Mode = ObjectColoringMode.ConnectedComponentIndex
                },
                ShowCustomDimensionalityWarning = true
            };

            m_toolsAdapter = new ToolsAdapter();

            // Created before InitializeProperties because the reset tool built there captures this
            // instance; IsDefault starts from the operation's current values.
            m_parameterResettable = new Resettable
            {
                ResetAction = ResetParameters,
                IsDefault = AreParametersDefault()
            };

            // Any property change on the operation may move a parameter away from its default, so
            // the reset state is recomputed; the handler is removed again in DisposeManaged.
            Operation.PropertyChanged += UpdateResetParametersButton;

            InitializeProperties();
        }

        #endregion

        #region Methods

        protected override void DisposeManaged()
        {
            // The base cleanup runs first, then the event subscription and every owned preview,
            // tool and adapter object are released.
            base.DisposeManaged();

            Operation.PropertyChanged -= UpdateResetParametersButton;

            m_preview?.Dispose();
            m_toolsAdapter?.Dispose();

            m_tracesAdapter?.Dispose();
            m_spineChannelAdapter?.Dispose();
            m_spinesAdapter?.Dispose();
            m_probabilityChannelAdapter?.Dispose();
            m_kernelAdapter?.Dispose();
        }

        /// <summary>
        /// Only ports 0 and 1 are connected here; ports 2 and 3 are connected in the method handler
        /// once the chosen method makes them required. Parameters are then set to their defaults.
        /// </summary>
        public override void InitializeOperation()
        {
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[1], 1, 0);

            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.Indexed);

            ResetParameters();
        }

        private void InitializeProperties()
        {
            // The selected entry is looked up from the operation's stored method rather than taken
            // as a fixed default.
            m_method = new OptionsPropertyModel<SpineTracingMethods>
            {
                Id = nameof(SpineTracer.SpineTracingMethod),
                Name = "Method",
                Description =
                    "AI-assisted: The spines will be detected automatically.\r\n" +
                    "Use Segments: Provide spine segments as an input.\r\n" +
                    "Use Probability Map: Provide a probability map of the spines as an input.",
                AvailableTypedOptions = SpineTracingOptions,
                SelectedTypedOption = SpineTracingOptions.FindMatchingOrFirst(Operation.SpineTracingMethod)
            };

            // The order matters: the method is stored first so UpdatePortSettings can recompute
            // which ports must be connected, then any required but unconnected port among 2 and 3
            // is connected. For example, a method that makes port 3 required while it is still
            // unconnected gets it connected here.
            m_method.PropertyChanged += Update(e =>
            {
                Operation.SpineTracingMethod = m_method.SelectedTypedOption.Value;

                Operation.UpdatePortSettings();

                if (Operation.InputPorts[2].MustBeConnected && !Operation.InputPorts[2].IsConnected)
                    SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[2], 1, 0);

                if (Operation.InputPorts[3].MustBeConnected && !Operation.InputPorts[3].IsConnected)
                    SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[3], 1, 0);

                // Visibility of the inputs and parameters and the channel label depend on the
                // method, so all models are refreshed.
                OperationChanged(nameof(SpineTracer.SpineTracingMethod));
            });

            SeparatorModel inputSeparator = new()
            {
                Id = "inputSeparator",
                Name = "Input",
            };

            InitializeInputProperties();

            SeparatorModel parameterSeparator = new()
            {
                Id = "parameterSeparator",
                Name = "Parameters",
                Tools = [new ResetToolModel(m_parameterResettable!)]
            };

            InitializeParameterProperties();

            // Every model exists at this point; this list gives the order in which items are
            // handed to the panel and to the tools adapter.
            Items =
            [
                m_method!,
                inputSeparator,
                m_traces!,
                m_spineChannel!,
                m_spines!,
                m_probabilityChannel!,
                parameterSeparator,
                m_maxSpineLength!,
                m_headThreshold!,
                m_headSizeFilterRangeSeparator!,
                m_headSizeFilterRange!,
                m_maxOverlap!
            ];

            m_toolsAdapter!.AddTools(Items);

            // Needs m_maxSpineLength, so it can only be built after InitializeParameterProperties.
            m_kernelAdapter = new KernelAdapter(Operation, Operation.InputPorts[1], m_maxSpineLength!);
        }

        /// <summary>
        /// Returns the label and help text for the port 1 channel: AI-assisted uses the channel for
        /// spine detection, every other method for spine neck detection. Called at start-up and
        /// again in OperationChanged so the label follows method changes.
        /// </summary>
        private (string, string) GetChannelInformation()
        {
            if (Operation.SpineTracingMethod == SpineTracingMethods.AiAssisted)
                return ("Channel", "Select the channel used for image-based spine detection.");

            return (
                "Trace channel",
                "Select the channel used for image-based spine neck detection."
            );
        }

        private void InitializeInputProperties()
        {
            // MaximumNumberOfOptions of 1 limits the selection to a single trace input.
            m_traces = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "Traces",
                Name = "Traces",
                Description = TracingUtil.ApplyTextWrapping(
                    "Select neuron or neurite traces of a preceding operation, e.g. \"Neuron Tracer\" or \"Import Document Objects\" to be associated with spines."),
                MaximumNumberOfOptions = 1
            };

            // Seeded with the port's current object tags so an existing connection shows up as
            // selected.
            m_tracesAdapter = new InputAdapter(Operation.InputPorts[0], m_traces)
            {
                SelectedInputs = Operation.InputPorts[0].ObjectTags
            };

            // Reacts only to SelectedTypedOptions changes and writes the adapter's selection back
            // into port 0.
            m_traces.PropertyChanged += Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions), e =>
            {
                Operation.InputPorts[0].SetConnection(m_tracesAdapter.SelectedInputs, true);
            });

            (var spineChannelName, var spineChannelDescription) = GetChannelInformation();

            m_spineChannel = new MultipleOptionsPropertyModel<ChannelIdentifierWithComponent>
            {
                Id = "Spine Channel",
                Name = spineChannelName,
                Description = spineChannelDescription,
                MaximumNumberOfOptions = 1
            };

            m_spineChannelAdapter = new ChannelWithComponentAdapter(Operation.InputPorts[1], m_spineChannel)
            {
                SelectedInputs = Operation.InputPorts[1].Channels
            };

            // nameof yields only the member name, so the InputIdentifier type argument still
            // produces the SelectedTypedOptions name raised by this ChannelIdentifierWithComponent
            // model.
            m_spineChannel.PropertyChanged += Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions), e =>
            {
                Operation.InputPorts[1].SetConnection(m_spineChannelAdapter.SelectedInputs, true);
            });

            m_spines = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "Spines",
                Name = "Spine segments",
                Description = TracingUtil.ApplyTextWrapping(
                    "Select spines of a preceding operation, e.g. \"Blob Finder\" or \"Import Document Objects\" to be associated with traces."),
                MaximumNumberOfOptions = 1,
                IsVisible = Operation.RequiresSpineObjectInput()
            };

            // The spine segment model is hidden unless RequiresSpineObjectInput, but the adapter
            // is created regardless so OperationChanged can update it.
            m_spinesAdapter = new InputAdapter(Operation.InputPorts[2], m_spines)
            {
                SelectedInputs = Operation.InputPorts[2].ObjectTags
            };

            m_spines.PropertyChanged += Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions), e =>
            {
                Operation.InputPorts[2].SetConnection(m_spinesAdapter.SelectedInputs, true);
            });

            m_probabilityChannel = new MultipleOptionsPropertyModel<ChannelIdentifierWithComponent>
            {
                Id = "Probability map",
                Name = "Probability map",
                Description = TracingUtil.ApplyTextWrapping(
                    "Select a channel that contains the probability map of the spines gained e.g. from a preceding operation like \"Deep Learning Reconstruction\" or \"Machine Learning Probability."),
                MaximumNumberOfOptions = 1,
                IsVisible = Operation.RequiresProbabilityMapInput()
            };

            // Same pattern for the probability map on port 3, visible only when
            // RequiresProbabilityMapInput.
            m_probabilityChannelAdapter = new ChannelWithComponentAdapter(Operation.InputPorts[3], m_probabilityChannel)
            {
                SelectedInputs = Operation.InputPorts[3].Channels
            };

            m_probabilityChannel.PropertyChanged += Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions), e =>
            {
                Operation.InputPorts[3].SetConnection(m_probabilityChannelAdapter.SelectedInputs, true);
            });
        }

        private void InitializeParameterProperties()
        {
            // The kernel size is bounded to 1 through 128 and stored in micrometers on the
            // operation.
            m_maxSpineLength = new KernelPropertyModel
            {
                Id = nameof(SpineTracer.MaxSpineLength),
                Name = "Max. spine length",
                Description = TracingUtil.ApplyTextWrapping(
                    "Define the maximum spine length, the distance from the trace surface to the top of spine head."),
                MinimumKernelSize = 1,
                MaximumKernelSize = 128,
                KernelSizeInMicroMeters = Operation.MaxSpineLength
            };

            m_maxSpineLength.Tools = [new KernelToolModel(m_maxSpineLength)];

            m_maxSpineLength.PropertyChanged += Update(nameof(KernelPropertyModel.KernelSizeInMicroMeters), e =>
            {
                Operation.MaxSpineLength = m_maxSpineLength.KernelSizeInMicroMeters;
            });

            // Head threshold, head size separator and head size filter are hidden when the method
            // is UseSpineObject.
            m_headThreshold = new PercentagePropertyModel
            {
                Id = nameof(SpineTracer.HeadThreshold),
                Name = "Head threshold",
                Description = TracingUtil.ApplyTextWrapping(
                    "Improve the detection of the spine heads. Lower values result in bigger heads. Higher values result in smaller heads."),
                IsAdvanced = true,
                IsVisible = Operation.SpineTracingMethod != SpineTracingMethods.UseSpineObject,
                PercentageValue = Operation.HeadThreshold
            };

            m_headThreshold.PropertyChanged += Update(nameof(PercentagePropertyModel.PercentageValue), e =>
            {
                Operation.HeadThreshold = m_headThreshold.PercentageValue;
            });

            // nameof of a field gives the string "m_headSizeFilterRangeSeparator" as Id.
            m_headSizeFilterRangeSeparator = new SeparatorModel
            {
                Id = nameof(m_headSizeFilterRangeSeparator),
                Name = "Head size range",
                Description = "Enable this option to filter the spines by their head size.",
                ShowSeparator = false,
                IsAdvanced = true,
                IsVisible = Operation.SpineTracingMethod != SpineTracingMethods.UseSpineObject
            };

            // CanBeDeactivated lets the range be switched off; IsActive maps to
            // HeadSizeFilterActive, separate from the range value.
            m_headSizeFilterRange = new UnitRangeSettingPropertyModel
            {
                Id = nameof(SpineTracer.HeadSizeFilterRange),
                Name = "Spine head size filter",
                Description = TracingUtil.ApplyTextWrapping(
                    "Enable this option to filter the spines by their head size."),
                IsAdvanced = true,
                CanBeDeactivated = true,
                IsVisible = Operation.SpineTracingMethod != SpineTracingMethods.UseSpineObject,
                IsActive = Operation.HeadSizeFilterActive,
                Value = Operation.HeadSizeFilterRange
            };

            m_headSizeFilterRange.Tools = [new UnitSettingToolModel(m_headSizeFilterRange)];

            // One handler serves two properties; any other property name is ignored.
            m_headSizeFilterRange.PropertyChanged += Update(e =>
            {
                switch (e.PropertyName)
                {
                    case nameof(UnitRangeSettingPropertyModel.Value):
                        Operation.HeadSizeFilterRange = m_headSizeFilterRange.Value;
                        break;
                    case nameof(UnitRangeSettingPropertyModel.IsActive):
                        Operation.HeadSizeFilterActive = m_headSizeFilterRange.IsActive;
                        break;
                }
            });

            // Max overlap only appears when spine objects are an input, matching the condition
            // used in AreParametersDefault.
            m_maxOverlap = new PercentagePropertyModel
            {
                Id = nameof(SpineTracer.MaxOverlap),
                Name = "Max. overlap",
                Description = TracingUtil.ApplyTextWrapping(
                    "Define the maximum overlap of the spine segment and trace. If overlap is larger than this value, the spine segment will be ignored."),
                IsAdvanced = true,
                IsVisible = Operation.RequiresSpineObjectInput(),
                PercentageValue = Operation.MaxOverlap
            };

            m_maxOverlap.PropertyChanged += Update(nameof(PercentagePropertyModel.PercentageValue), e =>
            {
                Operation.MaxOverlap = m_maxOverlap.PercentageValue;
            });
        }

        /// <summary>
        /// Pushes every operation value back into the models and adapters, re-evaluating visibility
        /// and the channel label from the current method.
        /// </summary>
        protected override void OperationChanged(string propertyName)
        {
            m_method!.SelectedTypedOption = SpineTracingOptions.FindMatchingOrFirst(Operation.SpineTracingMethod);

            m_tracesAdapter!.SelectedInputs = Operation.InputPorts[0].ObjectTags;

            (var spineChannelName, var spineChannelDescription) = GetChannelInformation();

            m_spineChannel!.Name = spineChannelName;
            m_spineChannel.Description = spineChannelDescription;

            m_spineChannelAdapter!.SelectedInputs = Operation.InputPorts[1].Channels;

            m_spines!.IsVisible = Operation.RequiresSpineObjectInput();

            m_spinesAdapter!.SelectedInputs = Operation.InputPorts[2].ObjectTags;

            m_probabilityChannel!.IsVisible = Operation.RequiresProbabilityMapInput();

            m_probabilityChannelAdapter!.SelectedInputs = Operation.InputPorts[3].Channels;

            m_maxSpineLength!.KernelSizeInMicroMeters = Operation.MaxSpineLength;

            m_headThreshold!.IsVisible = Operation.SpineTracingMethod != SpineTracingMethods.UseSpineObject;
            m_headThreshold.PercentageValue = Operation.HeadThreshold;

            m_headSizeFilterRangeSeparator!.IsVisible = Operation.SpineTracingMethod != SpineTracingMethods.UseSpineObject;

            m_headSizeFilterRange!.IsVisible = Operation.SpineTracingMethod != SpineTracingMethods.UseSpineObject;
            m_headSizeFilterRange.IsActive = Operation.HeadSizeFilterActive;
            m_headSizeFilterRange.Value = Operation.HeadSizeFilterRange;

            m_maxOverlap!.IsVisible = Operation.RequiresSpineObjectInput();
            m_maxOverlap.PercentageValue = Operation.MaxOverlap;
        }

        /// <summary>
        /// Restores only the tracing parameters from a new default settings object; the method and
        /// the port connections are left unchanged.
        /// </summary>
        private void ResetParameters()
        {
            SpineTracerSettings spineTracing = SpineTracerSettings.CreateDefault();

            Operation.MaxSpineLength = spineTracing.MaxSpineLength;
            Operation.MaxOverlap = spineTracing.MaxOverlap;
            Operation.HeadThreshold = spineTracing.HeadThreshold;
            Operation.HeadSizeFilterRange = spineTracing.HeadSizeFilterRange;
            Operation.HeadSizeFilterActive = spineTracing.HeadSizeFilterActive;
        }

        /// <summary>
        /// Runs on every operation property change, whatever its name, and stores the recomputed
        /// default state.
        /// </summary>
        private void UpdateResetParametersButton(object? sender, PropertyChangedEventArgs e)
        {
            if (m_parameterResettable != null)
                m_parameterResettable.IsDefault = AreParametersDefault();
        }

        /// <summary>
        /// Returns true when each relevant parameter equals the value in a new default settings
        /// object, compared with exact inequality.
        /// </summary>
        private bool AreParametersDefault()
        {
            SpineTracerSettings spineTracing = SpineTracerSettings.CreateDefault();
            var isParamNotDefault = false;

            // MaxOverlap only counts when the method needs spine object input; e.g. with
            // AI-assisted and RequiresSpineObjectInput false, a changed MaxOverlap still reports
            // default.
            if (Operation.RequiresSpineObjectInput())
                isParamNotDefault = Operation.MaxOverlap != spineTracing.MaxOverlap;

            // The head size range is compared by its upper and lower values, so two ranges with
            // equal bounds count as default.
            if (isParamNotDefault ||
                Operation.MaxSpineLength != spineTracing.MaxSpineLength ||
                Operation.HeadThreshold != spineTracing.HeadThreshold ||
                Operation.HeadSizeFilterActive != spineTracing.HeadSizeFilterActive ||
                Operation.HeadSizeFilterRange.UpperValue != spineTracing.HeadSizeFilterRange.UpperValue ||
                Operation.HeadSizeFilterRange.LowerValue != spineTracing.HeadSizeFilterRange.LowerValue)
                return false;

            return true;
        }

        #endregion
    }
}
