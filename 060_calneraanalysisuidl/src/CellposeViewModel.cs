/*
 * Binds the settings of a Cellpose segmentation operation to editable property models, in both
 * directions: each model's change handler writes its value into the operation, and
 * OperationChanged copies operation values back into the models. The constructor creates the
 * preview, tools adapter, cache validator and reset helper, and then InitializeProperties builds
 * the displayed items. GetModelOptions lists model files from the preferences folder plus a final
 * "Load from file" entry. Choosing a model runs AsyncLoadModel, which reads metadata on a worker
 * thread and applies it on the UI thread. Default cell diameter and minimum size are derived from
 * the primary input's smallest pixel size, both when resetting and when checking for defaults.
 */
using calnera.analysis.core;
using calnera.analysis.operations.cellpose;
using calnera.analysis.operations.dl;
using calnera.analysis.preferences;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;
using calnera.analysisui.settings;
using System.ComponentModel;
using System.IO;
using System.Runtime.ExceptionServices;

namespace calnera.analysis.ui.dl;

internal class CellposeViewModel : GenericViewModelBase<CellposeSegmentationOperation>
{
	#region Fields

	/// <summary>
	/// Exposed through PreviewModel and ToolModel and disposed in DisposeManaged.
	/// </summary>
	private preview.Preview m_preview;
	private ToolsAdapter m_toolsAdapter;

	/// <summary>
	/// Both channel models allow at most one selection; their adapters map the selection to and
	/// from the operation's input ports.
	/// </summary>
	private MultipleOptionsPropertyModel<ChannelIdentifierWithComponent> m_channel;
	private MultipleOptionsPropertyModel<ChannelIdentifierWithComponent> m_optionalChannel;
	private IntegerPropertyModel m_expectedDiameter;
    private KernelPropertyModel m_diameter;

	private PercentageRangePropertyModel m_quantileRange;
	private DoublePropertyModel m_probabilitiyThreshold;
	private DoublePropertyModel m_flowThreshold;
	private BooleanPropertyModel m_smoothNetworkOutput;

	private UnitSettingPropertyModel m_minSize;

	private ChannelWithComponentAdapter m_channelAdapter;
	private ChannelWithComponentAdapter m_optionalChannelAdapter;
	private KernelAdapter m_kernelAdapter;

	/// <summary>
	/// Drives the reset tool on the parameter separator; IsDefault is recomputed on every operation
	/// property change.
	/// </summary>
	private IResettable m_parameterResettable;
	/// <summary>
	/// On invalidation it clears the operation's extrema cache through cacheValidator_Invalidated.
	/// </summary>
	private OperationCacheStateValidator m_cacheValidator;

	private OptionsPropertyModel<string> m_model;
	/// <summary>
	/// Group label for options read from the models folder, including the "None" placeholder; the
	/// "Load from file" option has an empty group, and choosing it shows the external file picker.
	/// </summary>
	private string cellposeModelFolderGroup = "Models folder";
	/// <summary>
	/// Placeholder option with an empty Value, kept only when the models folder yields no model
	/// files.
	/// </summary>
	private string defaultModelName = "None";

	private FilePropertyModel m_externalModelFilePath;

	#endregion Fields

	#region Properties

	/// <summary>
	/// Fetched on each access, so a refresh sees a changed models folder path.
	/// </summary>
	private CellposePreferences CellposePreferences => CellposePreferences.Get();

	public override IPreviewViewModel PreviewModel => m_preview;

	public override IToolsViewModel ToolModel => m_toolsAdapter;

	#endregion Properties

	#region Constructors

	/// <summary>
	/// m_parameterResettable must exist before InitializeProperties, which puts it into the reset
	/// tool on the parameter separator.
	/// </summary>
	public CellposeViewModel(Experiment experiment, CellposeSegmentationOperation operation) : base(experiment, operation)
	{
		m_preview = new preview.Preview(experiment, operation);

		m_toolsAdapter = new ToolsAdapter();

		m_cacheValidator = new OperationCacheStateValidator(operation);
		m_cacheValidator.CacheInvalidated += cacheValidator_Invalidated;

		m_parameterResettable = new Resettable
        {
            ResetAction = ResetParameters,
            IsDefault = AreParametersDefault()
        };

        // Keeps the reset button state in step with any change to the operation, including changes
        // made by the property handlers below.
        Operation.PropertyChanged += UpdateResetParametersButton;

		InitializeProperties();
	}

	/// <summary>
	/// Handlers are detached before the helpers are disposed; setting the validator to null makes a
	/// second call skip that block.
	/// </summary>
	protected override void DisposeManaged()
	{
		base.DisposeManaged();

		Operation.PropertyChanged -= UpdateResetParametersButton;

		if (m_cacheValidator is not null)
		{
			m_cacheValidator.CacheInvalidated -= cacheValidator_Invalidated;
			m_cacheValidator.Dispose();
			m_cacheValidator = null;
		}

		m_preview?.Dispose();
		m_toolsAdapter?.Dispose();
		m_channelAdapter?.Dispose();
		m_optionalChannelAdapter?.Dispose();
		m_kernelAdapter?.Dispose();
	}

	private void cacheValidator_Invalidated(object sender, EventArgs e)
	{
		Operation.ResetExtremaCache();
	}
    #endregion Constructors

    #region Methods

    /// <summary>
    /// Connects both input ports, then writes the pixel-size-derived values and the default
    /// parameters into the operation.
    /// </summary>
    public override void InitializeOperation()
    {
        SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);
        SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[1], 0, 0);

        InitPixelSizeDependentProperties();
        ResetParameters();
    }

    /// <summary>
    /// Each model starts from the operation's current value, and its handler writes edits back, so
    /// the operation stays the source of truth.
    /// </summary>
    private void InitializeProperties()
	{
		m_channel = new MultipleOptionsPropertyModel<ChannelIdentifierWithComponent>()
		{
			Id = "Channel",
			Name = "Channel",
			OptionType = "Channel",
			Description = "Channel to be used for segmentation.",
			MaximumNumberOfOptions = 1,
		};
		// The main channel uses the primary input port; the optional channel uses the second input
		// port.
		m_channelAdapter = new ChannelWithComponentAdapter(Operation.GetPrimaryInputPort(), m_channel)
		{
			SelectedInputs = [ Operation.Channel ]
		};
		m_channel.PropertyChanged += Update(nameof(m_channel.SelectedTypedOptions), args =>
		{
			// Takes the single selected input, or null when nothing is selected.
			Operation.Channel = m_channelAdapter.SelectedInputs?.FirstOrDefault();
		});

		m_optionalChannel = new MultipleOptionsPropertyModel<ChannelIdentifierWithComponent>()
		{
			Id = "OptionalChannel",
			Name = "Optional channel",
			OptionType = "Optional channel",
			Description = "The second channel that can be used to help the segmentation, e.g. nuclei channel.",
			MinimumNumberOfOptions = 0,
			MaximumNumberOfOptions = 1
		};
		m_optionalChannelAdapter = new ChannelWithComponentAdapter(Operation.InputPorts[1], m_optionalChannel)
		{
			SelectedInputs = [ Operation.OptionalChannel ]
		};
		m_optionalChannel.PropertyChanged += Update(nameof(m_optionalChannel.SelectedTypedOptions), args =>
		{
			Operation.OptionalChannel = m_optionalChannelAdapter.SelectedInputs?.FirstOrDefault();
		});

		// The list always ends with "Load from file", so Last() switches to external-file mode.
		var modelOptions = GetModelOptions();
		m_model = new OptionsPropertyModel<string>()
		{
			Id = "ModelFilePath",
			Name = "Cellpose model",
			Description = "Choose between the available cellpose models in the models folder (defined in cellpose preferences).\r\nAlternatively, browse and select a model from a different folder.",
			GroupOptions = true,
			AvailableTypedOptions = modelOptions.ToArray(),
			SelectedTypedOption = string.IsNullOrEmpty(Operation.ModelFilePath) ? modelOptions.Last() : (modelOptions.FirstOrDefault(o => o.Value == Operation.ModelFilePath) ?? modelOptions.Last())
		};
		// Declared first so the refresh lambda captures the tool assigned in the same expression
		// and can disable it while it runs.
		ActionBasedToolModel refreshTool = null;
		m_model.Tools = [
			refreshTool = ActionBasedToolModelFactory.CreateRefreshTool(() => RefreshModelList(refreshTool), "Refresh to see all the available cellpose models in the models folder.", useFlatDesign: false)
		];
		m_model.PropertyChanged += Update(nameof(m_model.SelectedTypedOption), async args =>
		{
			var model = m_model.SelectedTypedOption;
			// A folder option loads its own Value, which is empty for "None". "Load from file"
			// keeps the current path only if it lies outside the models folder, otherwise it loads
			// null. For example, with folder C:\m, C:\x\a.onnx is kept and C:\m\a.onnx becomes
			// null.
			var file = model.Group == cellposeModelFolderGroup ? model.Value : Operation.ModelFilePath is not null && !IsInTheSameDir(Operation.ModelFilePath, CellposePreferences.CellposeModelDirectoryPath) ? Operation.ModelFilePath : null;
			// Starting the load disables both model controls before the picker's visibility is
			// changed.
			var loadTask = AsyncLoadModel(file);
			// The picker is created after this handler is attached, so it can still be null here.
			if (m_externalModelFilePath is not null)
			{
				m_externalModelFilePath.IsVisible = model.Group != cellposeModelFolderGroup;
			}
			await loadTask;
		});
		// The filter follows UseProtoBuf, as the file search in GetModelOptions does; the picker
		// is visible only outside folder mode.
		m_externalModelFilePath = new FilePropertyModel()
		{
			Id = "ModelFilePath",
			Name = "ONNX file",
			Description = "Browse and select a cellpose model from a file (ONNX format).",
			Title = string.Empty,
			IsExport = false,
			Document = Experiment.SourceDocument,
			InitialDirectory = CellposePreferences.CellposeModelDirectoryPath,
			Filter = Operation.UseProtoBuf ? "Protocol Buffer (*.pb)|*.pb" : "Cellpose Models (*.onnx)|*.onnx;|All Files(*.*)|*.*",
			IsVisible = m_model.SelectedTypedOption.Group != cellposeModelFolderGroup,
			ValueAsString = Operation.ModelFilePath
		};
		// Every path typed or browsed into the picker is loaded at once.
		m_externalModelFilePath.PropertyChanged += Update(nameof(m_externalModelFilePath.ValueAsString), async args =>
		{
			await AsyncLoadModel(m_externalModelFilePath.ValueAsString);
		});


		// Hosts the reset tool, which calls ResetParameters and shows whether the parameters are
		// at their defaults.
		var parameterSeparator = new SeparatorModel
		{
			Id = "parameterSeparator",
			Name = "Parameters",
			Tools = [new ResetToolModel(m_parameterResettable)]
		};
		m_expectedDiameter = new IntegerPropertyModel()
		{
			Id = "ExpectedDiameter",
			Name = "Model diameter",
			Description = "Enter the diameter in pixels which was used for training the model.\r\nDefault diameter for most of cellpose models is 30 (including CPSAM), except Nuclei based models which use 17.",
			Minimum = 1,
			IsAdvanced = true,
			Value = Operation.ExpectedDiameter
		};
		m_expectedDiameter.PropertyChanged += Update(nameof(m_expectedDiameter.Value), e =>
		{
			Operation.ExpectedDiameter = m_expectedDiameter.Value;
		});

        // Diameter is held in micrometers. When deactivated, Operation.DiameterActive becomes
        // false.
        m_diameter = new KernelPropertyModel()
        {
            Id = "Diameter",
            Name = "Cell diameter",
            Description = "Enter the cell diameter.\nYou can do this interactively using the measure tool next to this input field.\r\nIf you deactivate the cell diameter (CPSAM model does not require this value to be set), the model's diameter will be used.",
            MinimumKernelSize = 5,
            MaximumKernelSize = 600,
            AccessibleRangePercentage = 0.95,
            KernelSizeInMicroMeters = Operation.Diameter,
            IsActive = Operation.DiameterActive,
            CanBeDeactivated = true
        };
        m_diameter.Tools =
        [
			new KernelToolModel(m_diameter)
		];
		// Without a property-name filter, the switch sends value and active-state changes to
		// different operation properties.
		m_diameter.PropertyChanged += Update(args =>
		{
			switch (args.PropertyName)
			{
				case nameof(m_diameter.KernelSizeInMicroMeters):
					Operation.Diameter = m_diameter.KernelSizeInMicroMeters;
					break;
				case nameof(m_diameter.IsActive):
					Operation.DiameterActive = m_diameter.IsActive;
					break;
			}
		});

		m_quantileRange = new PercentageRangePropertyModel()
		{
			Id = "UpperQuantile",
			Name = "Normalization percentile",
			Description = "Select the percentiles to determine the intensity range to be used in normalization.\r\nIncrease the range if you have data with big background areas and very little area of actual bright signal.",
			IsAdvanced = true,
			PercentageLowerValue = Operation.LowerQuantile,
			PercentageUpperValue = Operation.UpperQuantile
		};
		// Lower and upper percentiles are written separately, so each edit changes only one bound.
		m_quantileRange.PropertyChanged += Update(args =>
		{
			switch (args.PropertyName)
			{
				case nameof(m_quantileRange.PercentageLowerValue):
					Operation.LowerQuantile = m_quantileRange.PercentageLowerValue;
					break;
				case nameof(m_quantileRange.PercentageUpperValue):
					Operation.UpperQuantile = m_quantileRange.PercentageUpperValue;
					break;
			}
		});

		// Bounds match the valid range [-6, 6] given in the description.
		m_probabilitiyThreshold = new DoublePropertyModel()
		{
			Id = "ProbabilityThreshold",
			Name = "Mask threshold",
			Description = @"Known as 'cellprob_threshold' in original Cellpose codebase.
This threshold will determine what is a cell and what is background.
Decrease the threshold to detect more/bigger cells. Valid range is [-6, 6].
",
			Minimum = -6,
			Maximum = 6,
			IsAdvanced = true,
			Value = Operation.ProbabilityThreshold
		};
		m_probabilitiyThreshold.PropertyChanged += Update(nameof(m_probabilitiyThreshold.Value), e => { Operation.ProbabilityThreshold = m_probabilitiyThreshold.Value; });

		// A minimum of 0.0001 keeps the value inside (0, 1], because zero is excluded.
		m_flowThreshold = new DoublePropertyModel()
		{
			Id = "FlowThreshold",
			Name = "Mask quality threshold",
			Description = @"Known as 'flow_threshold' in original Cellpose codebase.
This threshold will filter out the masks with lower quality value. Valid range is (0, 1].
Decrease the threshold to remove lower quality masks (ill-shaped masks).",
			Minimum = 0.0001,
			Maximum = 1,
			IsAdvanced = true,
			CanBeDeactivated = true,
			IsActive = Operation.UseFlowThreshold,
			Value = Operation.FlowThreshold
		};
		m_flowThreshold.PropertyChanged += Update(args =>
		{
			switch (args.PropertyName)
			{
				case nameof(m_flowThreshold.Value):
					Operation.FlowThreshold = m_flowThreshold.Value;
					break;
				case nameof(m_flowThreshold.IsActive):
					Operation.UseFlowThreshold = m_flowThreshold.IsActive;
					break;
			}
		});

		// The sigma in the description is read from DLPreferences once, when the model is built.
		m_smoothNetworkOutput = new BooleanPropertyModel()
		{
			Id = "SmoothNetworkOutput",
			Name = "Smooth Cellpose model results",
			Description = $"Based on the data, the model inference can generate artifacts that impact the detection of individual cells. "
			+ $"Smoothing can be employed to minimize these artifacts and enhance cell detection.\r\n"
			+ $"Applies a gaussian smoothing with standard deviation {DLPreferences.CellposeSmoothNetworkOutputSigma}.",
			IsAdvanced = true,
			Value = Operation.SmoothNetworkOutput
		};
		m_smoothNetworkOutput.PropertyChanged += Update(nameof(m_smoothNetworkOutput.Value), e => { Operation.SmoothNetworkOutput = m_smoothNetworkOutput.Value; });

		m_minSize = new UnitSettingPropertyModel()
		{
			Id = "MinSize",
			Name = "Min. cell size",
			Description = "Enter the minimal volume to filter out invalid cells.",
			DiameterString = "Min diameter",
			AreaString = "Min area",
			VolumeString = "Min volume",
			CanBeDeactivated = true,
			IsActive = Operation.MinSizeFilterActive,
			Value = Operation.MinSize
		};
		m_minSize.Tools =
		[
			new UnitSettingToolModel(m_minSize)
		];
		m_minSize.PropertyChanged += Update(args =>
		{
			switch (args.PropertyName)
			{
				case nameof(m_minSize.Value):
					Operation.MinSize = m_minSize.Value;
					break;
				case nameof(m_minSize.IsActive):
					Operation.MinSizeFilterActive = m_minSize.IsActive;
					break;
			}
		});

		// The order here is the display order; the same list is handed to the tools adapter.
		Items =
		[
			m_channel,
			m_optionalChannel,
			m_model,
			m_externalModelFilePath,
			parameterSeparator,
			m_expectedDiameter,
			m_diameter,
			m_quantileRange,
			m_probabilitiyThreshold,
			m_flowThreshold,
			m_smoothNetworkOutput,
			m_minSize
		];

		m_toolsAdapter.AddTools(Items);

		// Created last, because it needs the finished m_diameter model.
		m_kernelAdapter = new KernelAdapter(Operation, Operation.GetPrimaryInputPort(),
			m_diameter);
	}

	/// <summary>
	/// Rebuilds the model list and keeps the selection. A set ModelFilePath selects its matching
	/// option, an empty one keeps the previous selection, and anything unmatched falls back to
	/// "Load from file".
	/// </summary>
	private void RefreshModelList(ActionBasedToolModel refreshTool)
	{
		if (refreshTool is not null)
		{
			refreshTool.IsEnabled = false;
		}

		var selectedOption = m_model?.SelectedTypedOption;
		var modelOptions = GetModelOptions();
		if (m_model is not null)
		{
			m_model.AvailableTypedOptions = modelOptions.ToArray();
		}

		var selectedModelOption = selectedOption;
		if (!string.IsNullOrEmpty(Operation.ModelFilePath))
		{
			selectedModelOption = modelOptions.FirstOrDefault(o => o.Value == Operation.ModelFilePath);
		}
		// Null-conditional assignment: skipped when m_model is null.
		m_model?.SelectedTypedOption = selectedModelOption ?? modelOptions.Last();

		// If the selection compares equal to the one before the refresh, the model is reloaded
		// directly from Operation.ModelFilePath; this call is not awaited.
		if (selectedOption == m_model?.SelectedTypedOption)
		{
			AsyncLoadModel(Operation.ModelFilePath);
		}

		if (m_externalModelFilePath is not null)
		{
			// Follows the preferences, whose models folder may have changed since the picker was
			// created.
			m_externalModelFilePath.InitialDirectory = CellposePreferences.CellposeModelDirectoryPath;
		}
		if (refreshTool is not null)
		{
			refreshTool.IsEnabled = true;
		}
	}

	/// <summary>
	/// A folder with a.onnx and b.onnx gives [a, b, Load from file]. An empty or missing folder
	/// gives [None, Load from file]. Any exception while listing keeps the options built so far.
	/// </summary>
	private List<OptionItem<string>> GetModelOptions()
	{
		var modelOptions = new List<OptionItem<string>>()
		{
            new()
			{
				Group = cellposeModelFolderGroup, 
				Name = defaultModelName,
				Value = string.Empty,
			}
		};
		var dir = CellposePreferences.CellposeModelDirectoryPath;
		if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
		{
			try
			{
				// The search pattern follows UseProtoBuf, so only files of the expected format are
				// listed.
				var format = Operation.UseProtoBuf ? "*.pb" : "*.onnx";
				var models = Directory.GetFiles(dir, format);
				if (models.Length != 0)
				{
					modelOptions.Clear();
				}
				foreach (var model in models)
				{
					var modelName = Path.GetFileNameWithoutExtension(model);
					modelOptions.Add(new()
					{
						Group = cellposeModelFolderGroup, 
						Name = modelName,
						Value = model
					});
				}
				if (!string.IsNullOrEmpty(Operation.ModelFilePath))
				{
					var selectedModelName = Path.GetFileNameWithoutExtension(Operation.ModelFilePath);
					// Adds the current model when no listed option has its file name but it sits
					// directly in the models folder, so it can still be selected.
					if (!modelOptions.Any(o => o.Name == selectedModelName) && IsInTheSameDir(Operation.ModelFilePath, dir))
					{
						modelOptions.Add(new()
						{
							Group = cellposeModelFolderGroup,
							Name = selectedModelName,
							Value = Operation.ModelFilePath
						});
					}
				}
			}
			catch (Exception)
			{
			}
		}
		modelOptions.Add(new()
		{
			Group = string.Empty,
			Name = "Load from file",
			Value = string.Empty
		});
		return modelOptions;
	}

	/// <summary>
	/// Copies operation values into the models, and does nothing while BlockRunningOperation is
	/// set. Each model is null-checked, so the method tolerates calls before InitializeProperties
	/// has created it.
	/// </summary>
	protected override void OperationChanged(string propertyName)
	{
		if (Operation.BlockRunningOperation is not null)
		{
			return;
		}
		if (m_channelAdapter is not null)
		{
			m_channelAdapter.SelectedInputs = [Operation.Channel];
		}
		if (m_optionalChannelAdapter is not null)
		{
			m_optionalChannelAdapter.SelectedInputs = [Operation.OptionalChannel];
		}
		if (m_model is not null)
		{
			var availableModels = m_model.AvailableTypedOptions;
			// In folder mode the option matching ModelFilePath is reselected, or "Load from file"
			// if none matches; in external mode the selection stays and only the picker path below
			// is updated.
			var showAreaModels = m_model.SelectedTypedOption.Group == cellposeModelFolderGroup;
			m_model.SelectedTypedOption = showAreaModels ? availableModels.FirstOrDefault(o => o.Value == Operation.ModelFilePath) ?? availableModels.Last() : m_model.SelectedTypedOption;
		}
		if (m_externalModelFilePath is not null)
		{
			m_externalModelFilePath.ValueAsString = Operation.ModelFilePath;
		}
		if (m_expectedDiameter is not null)
		{
			m_expectedDiameter.Value = Operation.ExpectedDiameter;
		}
        if (m_diameter is not null)
        {
            m_diameter.KernelSizeInMicroMeters = Operation.Diameter;
        }
        if (m_diameter is not null)
        {
            m_diameter.IsActive = Operation.DiameterActive;
        }
        if (m_quantileRange is not null)
		{
			m_quantileRange.PercentageLowerValue = Operation.LowerQuantile;
		}
		if (m_quantileRange is not null)
		{
			m_quantileRange.PercentageUpperValue = Operation.UpperQuantile;
		}
		if (m_minSize is not null)
		{
			m_minSize.IsActive = Operation.MinSizeFilterActive;
		}
		if (m_minSize is not null)
		{
			m_minSize.Value = Operation.MinSize;
		}
		if (m_flowThreshold is not null)
		{
			m_flowThreshold.IsActive = Operation.UseFlowThreshold;
		}
		if (m_flowThreshold is not null)
		{
			m_flowThreshold.Value = Operation.FlowThreshold;
		}
		if (m_probabilitiyThreshold is not null)
		{
			m_probabilitiyThreshold.Value = Operation.ProbabilityThreshold;
		}
		if (m_smoothNetworkOutput is not null)
		{
			m_smoothNetworkOutput.Value = Operation.SmoothNetworkOutput;
		}
	}

	/// <summary>
	/// Keeps both model controls disabled and the operation in its loading state for the whole
	/// load, including failures.
	/// </summary>
	private async Task AsyncLoadModel(string externalModelFile)
	{
		if (m_model is not null)
		{
			m_model.IsEnabled = false;
		}
		if (m_externalModelFilePath is not null)
		{
			m_externalModelFilePath.IsEnabled = false;
		}
		Operation.BeginLoadingModel();

		Exception ex = null;
		try
		{
			var filePath = externalModelFile;
			// Metadata is read on the thread pool; SetModel is then applied on the UI thread.
			var metadata = await Task.Run(() => CellposeModelMetaData.Load(filePath));
			await calnera.BrowserUI.RunAsync(() => Operation.SetModel(filePath, metadata));
		}
		catch (Exception e)
		{
			// The exception is held so that the cleanup below runs before it is rethrown.
			ex = e;
		}
		// Ends loading and re-enables the controls on the UI thread, whether or not the load
		// succeeded.
		await calnera.BrowserUI.RunAsync(() =>
		{
			Operation.EndLoadingModel();
			if (m_model is not null)
			{
				m_model.IsEnabled = true;
			}
			if (m_externalModelFilePath is not null)
			{
				m_externalModelFilePath.IsEnabled = true;
			}
		});
		if (ex is not null)
		{
			// Callers that do not await this task leave the rethrown exception only on the
			// unobserved task.
			ExceptionDispatchInfo.Capture(ex).Throw();
		}
	}

	/// <summary>
	/// Resets only the numeric parameters; channels and the chosen model are untouched. The
	/// pixel-size-derived diameter and minimum size are set first, and the rest come from
	/// CellposeSettings defaults.
	/// </summary>
	private void ResetParameters()
	{
		var defaultSettings = CellposeSettings.CreateDefault();
		InitPixelSizeDependentProperties();
        Operation.LowerQuantile = defaultSettings.LowerQuantile;
		Operation.UpperQuantile = defaultSettings.UpperQuantile;
		Operation.ProbabilityThreshold = defaultSettings.ProbabilityThreshold;
		Operation.UseFlowThreshold = defaultSettings.UseFlowThreshold;
		Operation.FlowThreshold = defaultSettings.FlowThreshold;
		Operation.SmoothNetworkOutput = defaultSettings.SmoothNetworkOutput;
        Operation.MinSizeFilterActive = defaultSettings.MinSizeFilterActive;
        Operation.ExpectedDiameter = defaultSettings.ExpectedDiameter;
        Operation.DiameterActive = defaultSettings.DiameterActive;
    }

	private void UpdateResetParametersButton(object sender, PropertyChangedEventArgs e)
	{
		if (m_parameterResettable is not null)
		{
			m_parameterResettable.IsDefault = AreParametersDefault();
		}
	}

	/// <summary>
	/// Recomputes the same pixel-size-derived diameter and minimum area as
	/// InitPixelSizeDependentProperties, or takes the settings defaults when there is no input
	/// extent. Every value is compared exactly, so any difference reports non-default.
	/// </summary>
	private bool AreParametersDefault()
	{
		var defaultSettings = CellposeSettings.CreateDefault();
		var extent = Operation.GetPrimaryInputPort()?.Extent;

		var tmpDiameter = defaultSettings.Diameter;
		var tmpMinSize = defaultSettings.MinSize;
		if (extent is not null)
		{
			// With a smallest pixel size of 0.5: diameter 15, object size 2.5, area π/4 × 6.25 ≈
			// 4.909.
			var pixelSize = extent.PixelSize.Minimum;
			var objectSize = 5.0 * pixelSize;
			tmpDiameter = 30.0 * pixelSize;
			tmpMinSize = new UnitSetting { Value = Math.PI / 4 * objectSize * objectSize, Type = UnitType.Area };
		}

		if (Operation.DiameterActive != defaultSettings.DiameterActive ||
			Operation.Diameter != tmpDiameter ||
			Operation.MinSize.Type != tmpMinSize.Type ||
			Operation.MinSize.Value != tmpMinSize.Value ||
			Operation.ExpectedDiameter != defaultSettings.ExpectedDiameter ||
			Operation.LowerQuantile != defaultSettings.LowerQuantile ||
			Operation.UpperQuantile != defaultSettings.UpperQuantile ||
			Operation.ProbabilityThreshold != defaultSettings.ProbabilityThreshold ||
			Operation.UseFlowThreshold != defaultSettings.UseFlowThreshold ||
			Operation.FlowThreshold != defaultSettings.FlowThreshold ||
			Operation.SmoothNetworkOutput != defaultSettings.SmoothNetworkOutput ||
			Operation.MinSizeFilterActive != defaultSettings.MinSizeFilterActive)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Uses the smallest pixel size: a 30-pixel diameter, and the area of a circle 5 pixels across
	/// as the minimum size. With pixel size 0.2 this gives diameter 6 and area π/4 × 1.0 ≈ 0.785.
	/// Without an input extent nothing changes.
	/// </summary>
	private void InitPixelSizeDependentProperties()
	{
        var extent = Operation.GetPrimaryInputPort()?.Extent;
        if (extent is not null)
        {
            var pixelSize = extent.PixelSize.Minimum;
            var objectSize = 5.0 * pixelSize;
            Operation.Diameter = 30.0 * pixelSize;
            Operation.MinSize = new UnitSetting { Value = Math.PI / 4.0 * objectSize * objectSize, Type = UnitType.Area };
        }
	}

	/// <summary>
	/// Compares the directory part of the model path with dir: case-insensitive on Windows, exact
	/// elsewhere, and without normalizing either path. A null directory becomes empty, and any
	/// exception yields false.
	/// </summary>
	private bool IsInTheSameDir(string model, string dir)
	{
		try
		{
			var modelDir = Path.GetDirectoryName(model) ?? string.Empty;
			var comparer = OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
			return comparer.Equals(modelDir, dir);
		}
		catch
		{
			return false;
		}
	}
	#endregion Methods
}
