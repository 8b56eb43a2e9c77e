/*
 * Builds the settings panel for a segment tracking operation and keeps it in step with that
 * operation in both directions. The constructor creates one property model per setting. Each
 * model's change handler writes its value into the operation and updates which dependent settings
 * are visible or enabled. OperationChanged works the other way, reloading every model from the
 * operation, and is queued whenever the pipeline changes. The centroid list is rebuilt from the
 * experiment's channel count, so its indices map to centroid styles and channels.
 */
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.core;
// using calnera.analysis.core.extensions; (no such namespace; nothing of it is used here)
using calnera.analysis.utils;
using calnera.analysis.ui;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using calnera;
using calnera.browser;
using Vision.Wpf.Controls;
using static analysis.operations.ui.Resources.ResourceStrings;
using calnera.analysisoperations.tracking;
using calnera.objectstore.features;
using calnera.ImageAbstraction;

namespace analysis.operations.ui.segment
{
	/// <inheritdoc/>
	internal class SegmentTrackerViewModel : calnera.analysis.ui.wpf.GenericViewModelBase<SegmentTrackerOperationBase>
	{
		/// <summary>
		/// Fixed list of motion choices shared by all instances; both the initial selection and
		/// OperationChanged look up the operation's motion type here.
		/// </summary>
		static readonly OptionItem<MotionType>[] MotionTypes = new OptionItem<MotionType>[]
		{
			new() { Name = Tracking_MotionType_BrownianMotion, Value = MotionType.BrownianMotion },
			new() { Name = Tracking_MotionType_LinearRegression, Value = MotionType.LinearRegression },
			new() { Name = Tracking_MotionType_ConalAngle, Value = MotionType.ConalAngle },
		};

		/// <summary>
		/// Feature ids used only to look up display names: index 0 labels the Bounds option, index
		/// 1 the Geometric option, and index 2 gives the prefix of each per-channel intensity
		/// option.
		/// </summary>
		static readonly string[] CentroidFeatureIds =
		[
			"calnera.analysis.features.location",
			"calnera.analysis.features.geometric-centroid",
			"calnera.analysis.features.center-of-mass"
		];

		/// <summary>
		/// Current centroid choices: index 0 is Bounds, index 1 is Geometric, and index 2 plus n is
		/// intensity on channel n. Replaced each time OperationChanged runs, so the channel entries
		/// follow the experiment.
		/// </summary>
		OptionItem<CentroidStyle>[] m_centroidOptions;
		/// <summary>
		/// Set only while SelectCentroidOption assigns the selection, so the centroid handler does
		/// not write that selection back into the operation.
		/// </summary>
		bool m_selectingCentroid;

		InputAdapter? m_inputAdapter;
		InputAdapter? m_continueTracksAdapter;

		OptionsPropertyModel<MotionType>? m_motionType;
		DoublePropertyModel? m_maxAngle;
		UnitSettingPropertyModel? m_maxDistance;
		BooleanPropertyModel? m_computeMaxDistance;
		IntegerPropertyModel? m_maxTimePoints;
		OptionsPropertyModel<CentroidStyle>? m_centroid;
		BooleanPropertyModel? m_allowFusions;
		BooleanPropertyModel? m_allowDivisions;
		IntegerPropertyModel? m_limitFusions;
		IntegerPropertyModel? m_limitDivisions;
		IntegerPropertyModel? m_minFusionTime;
		IntegerPropertyModel? m_maxTimeGap;
		BooleanPropertyModel? m_deleteZeroTracks;
		StringPropertyModel? m_weighting;

		public override IToolsViewModel? ToolModel => m_toolsAdapter;
		private ToolsAdapter? m_toolsAdapter;

		/// <summary>
		/// Bridges the operation's length value and the unit setting that the distance editor
		/// shows.
		/// </summary>
		private UnitSetting MaxDistanceAsUnitSetting
		{
			get => Operation.MaxDistance.AsUnitValue().AsUnitSetting();
			set
			{
				// Writes only when the value differs. The new value is converted to the Diameter
				// unit type, and its numeric base value is passed to Length.Meters.
				if (MaxDistanceAsUnitSetting != value)
					Operation.MaxDistance = calnera.units.Length.Meters(value.ToType(UnitType.Diameter).AsUnitValue().NumericBaseValue);
			}
		}

		/// <inheritdoc/>
		public SegmentTrackerViewModel(Experiment experiment, SegmentTrackerOperationBase operation) : base(experiment, operation)
		{
			// Created before InitializeProperties because that method ends by handing all items to
			// this adapter.
			this.m_toolsAdapter = new ToolsAdapter();
			// Built before the properties so the centroid model gets its option list when it is
			// created.
			this.m_centroidOptions = this.BuildCentroidOptions();
			this.InitializeProperties();
			// Subscriptions come last, so no pipeline, tracking or registry event reaches a
			// half-built set of models.
			this.AttachEventHandlers();
		}

		/// <inheritdoc/>
		protected override void DisposeManaged()
		{
			// Unsubscribing first keeps pipeline, tracking and feature events from calling into
			// models that are being torn down.
			this.DetachEventHandlers();

			base.DisposeManaged();

			this.m_inputAdapter?.Dispose();
			this.m_inputAdapter = null;

			this.m_continueTracksAdapter?.Dispose();
			this.m_continueTracksAdapter = null;

			this.m_toolsAdapter!.Dispose();
			this.m_toolsAdapter = null;
		}

		public override void InitializeOperation()
		{
			// Port 0 carries the objects to track; port 1 feeds the optional continue-tracks
			// input.
			var input = Operation.InputPorts[0];
			SettingsControlGeneralInitializations.ConnectInputPort(input, 1, 0);
			SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.CUSTOM);

			// The maximum distance is seeded from the source scope only when the experiment has
			// one; otherwise the operation keeps its current value.
			if (Experiment.SourceScope != null)
			{
				Operation.InitMaxDistance(Experiment.SourceScope);
			}
		}

		private void InitializeProperties()
		{
			var inputModel = new MultipleOptionsPropertyModel<InputIdentifier>()
			{
				Id = "Input",
				Name = Tracking_Input_Name,
				OptionType = Tracking_Input_OptionType,
				Description = Tracking_Input_Description,
				MaximumNumberOfOptions = 1
			};
			this.m_inputAdapter = new InputAdapter(Operation.InputPorts[0], inputModel)
			{
				SelectedInputs = Operation.InputPorts[0].ObjectTags
			};
			// Pushes the selection back into port 0 each time the chosen options change.
			inputModel.PropertyChanged += this.Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions), e =>
			{
				Operation.InputPorts[0].SetConnection(m_inputAdapter.SelectedInputs, true);
			});

			// Optional second input: zero or one selection is allowed, and it is bound to port 1.
			var continueTracksModel = new MultipleOptionsPropertyModel<InputIdentifier>()
			{
				Id = "Continue tracks",
				Name = Tracking_ContinueTracks_Name,
				OptionType = Tracking_Input_OptionType,
				Description = Tracking_ContinueTracks_Description,
				MinimumNumberOfOptions = 0,
				MaximumNumberOfOptions = 1,
			};
			this.m_continueTracksAdapter = new InputAdapter(Operation.InputPorts[1], continueTracksModel)
			{
				SelectedInputs = Operation.InputPorts[1].ObjectTags
			};
			continueTracksModel.PropertyChanged += this.Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions), e =>
			{
				Operation.InputPorts[1].SetConnection(m_continueTracksAdapter.SelectedInputs, true);
			});

			var motionTypeSeparator = new SeparatorModel
			{
				Id = "Motion type separator",
				Name = Tracking_ParameterSeparator_Name,
				ShowSeparator = true
			};
			this.m_motionType = new OptionsPropertyModel<MotionType>
			{
				Id = "MotionType",
				Name = Tracking_MotionType_Name,
				Description = Tracking_MotionType_Description,
				AvailableTypedOptions = MotionTypes,
				SelectedTypedOption = MotionTypes.FindMatchingOrFirst(Operation.MotionType)
			};
			// Besides storing the choice, this shows the angle setting only for ConalAngle and the
			// time point setting only for ConalAngle and LinearRegression. These are the same
			// rules used at creation and in OperationChanged.
			this.m_motionType.PropertyChanged += this.Update(nameof(OptionsPropertyModel<MotionType>.SelectedTypedOption), e =>
			{
				Operation.MotionType = this.m_motionType.SelectedTypedOption.Value;
				this.m_maxAngle!.IsVisible = Operation.MotionType == MotionType.ConalAngle;
				this.m_maxTimePoints!.IsVisible = Operation.MotionType == MotionType.ConalAngle || Operation.MotionType == MotionType.LinearRegression;
			});

			// The angle is limited to 0 through 180 and is shown only for the ConalAngle motion
			// type.
			this.m_maxAngle = new DoublePropertyModel
			{
				Id = "MaxAngle",
				Name = Tracking_MaxAngle_Name,
				Description = Tracking_MaxAngle_Description,
				IsVisible = Operation.MotionType == MotionType.ConalAngle,
				Value = Operation.MaxAngle,
				Minimum = 0,
				Maximum = 180
			};
			this.m_maxAngle.PropertyChanged += this.Update(nameof(DoublePropertyModel.Value), e =>
			{
				Operation.MaxAngle = this.m_maxAngle.Value;
			});

			// The unit type is fixed and negative values are rejected. The editor is disabled
			// while the operation computes the distance itself.
			this.m_maxDistance = new UnitSettingPropertyModel
			{
				Id = "MaxDistance",
				Name = Tracking_MaxDistance_Name,
				Description = Tracking_MaxDistance_Description,
				AllowsNegativeValues = false,
				UnitTypeChangeable = false,
				Value = this.MaxDistanceAsUnitSetting,
				IsEnabled = !Operation.ComputeMaxDistance
			};
			this.m_maxDistance.PropertyChanged += this.Update(nameof(UnitSettingPropertyModel.Value), e =>
			{
				this.MaxDistanceAsUnitSetting = this.m_maxDistance.Value;
			});
			this.m_maxDistance.Tools = new IToolModel[]
			{
				new UnitSettingToolModel(this.m_maxDistance),
			};

			this.m_computeMaxDistance = new BooleanPropertyModel
			{
				Id = "ComputeMaxDistance",
				Name = Tracking_ComputeMaxDistance_Name,
				Description = Tracking_ComputeMaxDistance_Description,
				Value = Operation.ComputeMaxDistance
			};
			// Turning on the computed distance disables manual entry, and turning it off
			// re-enables the editor.
			this.m_computeMaxDistance.PropertyChanged += this.Update(nameof(BooleanPropertyModel.Value), e =>
			{
				Operation.ComputeMaxDistance = this.m_computeMaxDistance.Value;
				this.m_maxDistance!.IsEnabled = !Operation.ComputeMaxDistance;
			});

			// Requires at least one time point, and is shown only for the two motion types that
			// look back over several points.
			this.m_maxTimePoints = new IntegerPropertyModel
			{
				Id = "MaxTimePoints",
				Name = Tracking_MaxTimePoints_Name,
				Description = Tracking_MaxTimePoints_Description,
				Minimum = 1,
				IsAdvanced = true,
				IsVisible = Operation.MotionType == MotionType.ConalAngle || Operation.MotionType == MotionType.LinearRegression,
				Value = Operation.MaxTimePoints
			};
			this.m_maxTimePoints.PropertyChanged += this.Update(nameof(IntegerPropertyModel.Value), e =>
			{
				Operation.MaxTimePoints = this.m_maxTimePoints.Value;
			});

			var trackOptionSeparator = new SeparatorModel
			{
				Id = "Track options separator",
				Name = string.Empty,
				ShowSeparator = true,
				IsAdvanced = true
			};
			this.m_centroid = new OptionsPropertyModel<CentroidStyle>
			{
				Id = "Centroid",
				Name = Tracking_Centroid_Name,
				Description = Tracking_Centroid_Description,
				IsAdvanced = true,
				AvailableTypedOptions = this.m_centroidOptions,
			};
			// Maps the chosen entry back to a style and a channel. For an intensity entry the
			// channel is its index minus 2. With three channels the list holds five entries, so
			// choosing index 3 stores channel 1.
			this.m_centroid.PropertyChanged += this.Update(nameof(OptionsPropertyModel<CentroidStyle>.SelectedTypedOption), e =>
			{
				// Selections made by SelectCentroidOption already reflect the operation, so they
				// are not written back.
				if (this.m_selectingCentroid)
				{
					return;
				}
				Operation.Centroid = m_centroid.SelectedTypedOption.Value;
				if (Operation.Centroid == CentroidStyle.Intensity)
				{
					var channelIndex = Array.IndexOf(this.m_centroidOptions, this.m_centroid.SelectedTypedOption);
					// Indices 0 and 1 are the non-intensity entries; only positions from 2 on
					// carry a channel.
					if (channelIndex >= 2)
					{
						Operation.Channel = channelIndex - 2;
					}
				}
			});
			// Must run after the handler is attached and the options are assigned. The handler
			// does not write this selection back to the operation.
			this.SelectCentroidOption();

			var trackSeparator = new SeparatorModel
			{
				Id = "Track filtering separator",
				Name = Tracking_TrackSeparator_Name,
				ShowSeparator = true
			};
			this.m_allowDivisions = new BooleanPropertyModel
			{
				Id = "AllowDivisions",
				Name = Tracking_AllowDivisions_Name,
				Description = Tracking_AllowDivisions_Description,
				Value = Operation.AllowDivisions
			};
			// The divisions flag controls whether the division limit is shown, and together with
			// the fusions flag decides whether the minimum fusion time is shown.
			this.m_allowDivisions.PropertyChanged += this.Update(nameof(BooleanPropertyModel.Value), e =>
			{
				Operation.AllowDivisions = this.m_allowDivisions.Value;
				this.m_limitDivisions!.IsVisible = Operation.AllowDivisions;
				this.m_minFusionTime!.IsVisible = Operation.AllowFusions && Operation.AllowDivisions;
			});
			// The limit can be switched off: IsActive maps to LimitDivisions and Value maps to
			// MaxDivisions, with a floor of 2.
			this.m_limitDivisions = new IntegerPropertyModel
			{
				Id = "MaxDivisions",
				Name = Tracking_LimitDivisions_Name,
				Description = Tracking_LimitDivisions_Description,
				Minimum = 2,
				IsVisible = Operation.AllowDivisions,
				IsActive = Operation.LimitDivisions,
				CanBeDeactivated = true,
				IsAdvanced = true,
				Value = Operation.MaxDivisions
			};
			// This overload receives every property change, so the switch picks out Value and
			// IsActive and ignores the rest.
			this.m_limitDivisions.PropertyChanged += this.Update(e =>
			{
				switch (e.PropertyName)
				{
					case nameof(IntegerPropertyModel.Value):
						Operation.MaxDivisions = this.m_limitDivisions.Value;
						break;
					case nameof(PropertyModelBase.IsActive):
						Operation.LimitDivisions = this.m_limitDivisions.IsActive;
						break;
				}
			});

			this.m_allowFusions = new BooleanPropertyModel
			{
				Id = "AllowFusions",
				Name = Tracking_AllowFusions_Name,
				Description = Tracking_AllowFusions_Description,
				Value = Operation.AllowFusions
			};
			// Mirrors the divisions handler: the fusions flag decides whether the fusion limit is
			// shown, and the minimum fusion time needs both fusions and divisions.
			this.m_allowFusions.PropertyChanged += this.Update(nameof(BooleanPropertyModel.Value), e =>
			{
				Operation.AllowFusions = this.m_allowFusions.Value;
				this.m_limitFusions!.IsVisible = Operation.AllowFusions;
				this.m_minFusionTime!.IsVisible = Operation.AllowFusions && Operation.AllowDivisions;
			});
			this.m_limitFusions = new IntegerPropertyModel
			{
				Id = "MaxFusions",
				Name = Tracking_LimitFusions_Name,
				Description = Tracking_LimitFusions_Description,
				Minimum = 2,
				IsVisible = Operation.AllowFusions,
				IsActive = Operation.LimitFusions,
				CanBeDeactivated = true,
				IsAdvanced = true,
				Value = Operation.MaxFusions
			};
			// Same split as the division limit: Value goes to MaxFusions and IsActive goes to
			// LimitFusions.
			this.m_limitFusions.PropertyChanged += this.Update(e =>
			{
				switch (e.PropertyName)
				{
					case nameof(IntegerPropertyModel.Value):
						Operation.MaxFusions = this.m_limitFusions.Value;
						break;
					case nameof(PropertyModelBase.IsActive):
						Operation.LimitFusions = this.m_limitFusions.IsActive;
						break;
				}
			});
			// Shown only when fusions and divisions are both allowed; zero is accepted.
			this.m_minFusionTime = new IntegerPropertyModel
			{
				Id = "MinFusionTime",
				Name = Tracking_MinFusionTime_Name,
				Description = Tracking_MinFusionTime_Description,
				Minimum = 0,
				IsVisible = Operation.AllowFusions && Operation.AllowDivisions,
				IsAdvanced = true,
				Value = Operation.MinFusionTime
			};
			this.m_minFusionTime.PropertyChanged += this.Update(nameof(IntegerPropertyModel.Value), e =>
			{
				Operation.MinFusionTime = this.m_minFusionTime.Value;
			});

			var timeGapSeparator = new SeparatorModel
			{
				Id = "Track separator",
				Name = Tracking_FilterSeparator_Name,
				ShowSeparator = true
			};
			// Zero is the smallest accepted gap.
			this.m_maxTimeGap = new IntegerPropertyModel
			{
				Id = "MaxTimeGap",
				Name = Tracking_MaxTimeGap_Name,
				Description = Tracking_MaxTimeGap_Description,
				Minimum = 0,
				Value = Operation.MaxTimeGap
			};
			this.m_maxTimeGap.PropertyChanged += this.Update(nameof(IntegerPropertyModel.Value), e =>
			{
				Operation.MaxTimeGap = this.m_maxTimeGap.Value;
			});
			this.m_deleteZeroTracks = new BooleanPropertyModel
			{
				Id = "DeleteZeroTracks",
				Name = Tracking_DeleteZeroTracks_Name,
				Description = Tracking_DeleteZeroTracks_Description,
				IsAdvanced = true,
				Value = Operation.DeleteZeroTracks
			};
			this.m_deleteZeroTracks.PropertyChanged += this.Update(nameof(BooleanPropertyModel.Value), e =>
			{
				Operation.DeleteZeroTracks = this.m_deleteZeroTracks.Value;
			});

			var weightingSeparator = new SeparatorModel
			{
				Id = "Time gap separator",
				Name = string.Empty,
				ShowSeparator = true,
				IsAdvanced = true
			};
			// Read-only text summary of the similarity features. It changes only through the
			// dialog tool attached below or a reload in OperationChanged.
			this.m_weighting = new StringPropertyModel
			{
				Id = "Weighting",
				Name = Tracking_Weighting_Name,
				Description = Tracking_Weighting_Description,
				IsAdvanced = true,
				IsReadOnly = true,
				ValueAsString = SimilarityFeaturesDialogModel.GetSelectedFeaturesText(Operation.SimilarityFeatures),
				Tools = new IToolModel[]
				{
					ActionBasedToolModelFactory.CreateOpenDialogTool(
						OpenSimilarityFeaturesDialog,
						Tracking_Weighting_Description)
				}
			};

			// The settings appear in this order, separators included.
			this.Items =
			[
				inputModel,
				continueTracksModel,
				motionTypeSeparator,
				this.m_motionType,
				this.m_maxAngle,
				this.m_maxDistance,
				this.m_computeMaxDistance,
				this.m_maxTimePoints,
				trackOptionSeparator,
				this.m_centroid,
				trackSeparator,
				this.m_allowDivisions,
				this.m_limitDivisions,
				this.m_allowFusions,
				this.m_limitFusions,
				this.m_minFusionTime,
				timeGapSeparator,
				this.m_maxTimeGap,
				this.m_deleteZeroTracks,
				weightingSeparator,
				this.m_weighting
			];

			this.m_toolsAdapter.AddTools(this.Items);
		}

		/// <summary>
		/// Reloads every model from the operation. If a model raises its change event here, its
		/// handler writes the same value back into the operation. The centroid selection is kept
		/// from doing so by the flag in SelectCentroidOption.
		/// </summary>
		protected override void OperationChanged(string propertyName)
		{
			if (this.m_inputAdapter != null)
				this.m_inputAdapter.SelectedInputs = Operation.InputPorts[0].ObjectTags;

			if (this.m_continueTracksAdapter != null)
				this.m_continueTracksAdapter.SelectedInputs = Operation.InputPorts[1].ObjectTags;

			this.m_motionType!.SelectedTypedOption = MotionTypes.FindMatchingOrFirst(Operation.MotionType);

			this.m_maxAngle!.IsVisible = Operation.MotionType == MotionType.ConalAngle;
			this.m_maxAngle.Value = Operation.MaxAngle;

			this.m_maxDistance!.IsEnabled = !Operation.ComputeMaxDistance;
			this.m_maxDistance.Value = this.MaxDistanceAsUnitSetting;

			this.m_computeMaxDistance!.Value = Operation.ComputeMaxDistance;

			this.m_maxTimePoints!.IsVisible = Operation.MotionType == MotionType.ConalAngle || Operation.MotionType == MotionType.LinearRegression;
			this.m_maxTimePoints.Value = Operation.MaxTimePoints;

			// Rebuilt here so a change in the experiment's channel count shows up in the list
			// before the selection is restored.
			this.m_centroidOptions = this.BuildCentroidOptions();
			this.m_centroid!.AvailableTypedOptions = this.m_centroidOptions;
			this.SelectCentroidOption();

			this.m_allowFusions!.Value = Operation.AllowFusions;
			this.m_allowDivisions!.Value = Operation.AllowDivisions;
			this.m_limitFusions!.IsVisible = Operation.AllowFusions;
			this.m_limitFusions.IsActive = Operation.LimitFusions;
			this.m_limitFusions.Value = Operation.MaxFusions;
			this.m_limitDivisions!.IsVisible = Operation.AllowDivisions;
			this.m_limitDivisions.IsActive = Operation.LimitDivisions;
			this.m_limitDivisions.Value = Operation.MaxDivisions;
			this.m_minFusionTime!.IsVisible = Operation.AllowFusions && Operation.AllowDivisions;
			this.m_minFusionTime.Value = Operation.MinFusionTime;
			this.m_maxTimeGap!.Value = Operation.MaxTimeGap;
			this.m_deleteZeroTracks!.Value = Operation.DeleteZeroTracks;
			this.m_weighting!.ValueAsString = SimilarityFeaturesDialogModel.GetSelectedFeaturesText(Operation.SimilarityFeatures);
		}

		private void AttachEventHandlers()
		{
			// All three pipeline events share one handler because each of them only needs a full
			// reload.
			var pipeline = this.Experiment?.Pipeline;
			if (pipeline != null)
			{
				pipeline.Changed += this.OnPipelineChanged;
				pipeline.ConnectionChanged += this.OnPipelineChanged;
				pipeline.OperationRenamed += this.OnPipelineChanged;
			}

			if (Operation != null)
			{
				Operation.TrackingDone += this.OnTrackingDone;
			}

			// The registry is reached through a shared instance, so this subscription must be
			// removed in DetachEventHandlers. Otherwise the registry keeps a delegate that
			// references this view model.
			FeatureRegistry.Instance.FeaturesChanged += this.OnFeaturesChanged;
		}

		private void DetachEventHandlers()
		{
			var pipeline = this.Experiment?.Pipeline;
			if (pipeline != null)
			{
				pipeline.Changed -= this.OnPipelineChanged;
				pipeline.ConnectionChanged -= this.OnPipelineChanged;
				pipeline.OperationRenamed -= this.OnPipelineChanged;
			}

			if (Operation != null)
			{
				Operation.TrackingDone -= this.OnTrackingDone;
			}

			FeatureRegistry.Instance.FeaturesChanged -= this.OnFeaturesChanged;
		}

		private void OnPipelineChanged(object? source, EventArgs args)
		{
			// Queues the reload through BrowserUI.RunAsync with an empty property name instead of
			// running it inside the pipeline's event.
			BrowserUI.RunAsync(OperationChanged, string.Empty);
		}

		private void OnTrackingDone(object? sender, TrackingDoneEventArgs args)
		{
			// Runs on the UI through BrowserUI. A computed distance may have changed during
			// tracking, so the editor is refreshed, but only in that mode.
			BrowserUI.RunUI(() =>
			{
				if (Operation.ComputeMaxDistance)
				{
					this.m_maxDistance!.Value = this.MaxDistanceAsUnitSetting;
				}
			});
		}

		private void OnFeaturesChanged(object? sender, EventArgs e)
		{
			if (Operation is null)
			{
				return;
			}

			// Feature names may have changed, so the operation is asked on the UI thread to raise
			// its property notifications.
			BrowserUI.RunUI(() => Operation.NotifyPropertiesChanged());
		}

		/// <summary>
		/// Picks a display name for a feature id: the registered descriptor's name, otherwise the
		/// descriptor factory's name, otherwise the given resource string.
		/// </summary>
		private static string ResolveCentroidName(string featureId, string fallbackName)
		{
			var descriptor = FeatureRegistry.Instance.GetFeatureDescriptor(featureId);
			if (descriptor != null)
			{
				return descriptor.Name;
			}

			var factory = FeatureRegistry.Instance.GetFeatureDescriptorFactory(featureId);
			if (factory != null)
			{
				return factory.Name;
			}

			return fallbackName;
		}

		private OptionItem<CentroidStyle>[] BuildCentroidOptions()
		{
			var scopeDescription = this.Experiment.GetResultStorageScopeDescription();
			var intensityName = ResolveCentroidName(CentroidFeatureIds[2], Tracking_Centroid_Intensity);
			var options = new List<OptionItem<CentroidStyle>>
			{
				new()
				{
					Name = ResolveCentroidName(CentroidFeatureIds[0], Tracking_Centroid_BoundingBox),
					Value = CentroidStyle.Bounds,
				},
				new()
				{
					Name = ResolveCentroidName(CentroidFeatureIds[1], Tracking_Centroid_Geometry),
					Value = CentroidStyle.Geometric,
				}
			};

			// A null scope description counts as zero channels; then only the two fixed options
			// remain.
			var channelCount = scopeDescription?.Channels ?? 0;
			// One intensity entry per channel. Its label numbers channels from 1, while the stored
			// channel index stays zero-based.
			for (var channelIndex = 0; channelIndex < channelCount; channelIndex++)
			{
				options.Add(new()
				{
					Name = string.Format(Tracking_Centroid_IntensityChannelFormat, intensityName, channelIndex + 1),
					Value = CentroidStyle.Intensity,
				});
			}

			return options.ToArray();
		}

		private void SelectCentroidOption()
		{
			// Any style other than Bounds and Geometric maps to 2 plus the channel, clamped to the
			// last entry. With three channels (five entries) and channel 5, Min(4, 7) gives 4, the
			// last channel. With no channels, Min(1, 2 + channel) selects Geometric for any
			// channel from -1 up, while the operation keeps its style because the handler is
			// muted.
			var selectedIndex = Operation.Centroid switch
			{
				CentroidStyle.Bounds => 0,
				CentroidStyle.Geometric => 1,
				_ => System.Math.Min(m_centroidOptions.Length - 1, 2 + Operation.Channel)
			};

			// A channel of -3 or lower makes the index negative; in that case no selection is
			// made.
			if (selectedIndex >= 0 && selectedIndex < m_centroidOptions.Length)
			{
				// The flag is cleared in finally, so an exception from the assignment cannot leave
				// the handler muted.
				this.m_selectingCentroid = true;
				try
				{
					this.m_centroid!.SelectedTypedOption = this.m_centroidOptions[selectedIndex];
				}
				finally
				{
					this.m_selectingCentroid = false;
				}
			}
		}

		private void OpenSimilarityFeaturesDialog()
		{
			if (Operation is null)
			{
				return;
			}

			// The dialog edits its own model built from the current features; the operation
			// changes only when the dialog returns true.
			var dialogModel = new SimilarityFeaturesDialogModel(Operation.SimilarityFeatures, Experiment);
			var dialog = new SimilarityFeaturesDialog
			{
				DataContext = dialogModel
			};
			var result = dialog.ShowDialog(true);
			if (result == true)
			{
				// Copies the dialog's features into a new collection, notifies the operation
				// through FeatureUpdated and refreshes the summary text. Any other dialog result
				// leaves both the operation and the text unchanged.
				Operation.SimilarityFeatures = [.. dialogModel.SimilarityFeatures];
				Operation.FeatureUpdated();
				this.m_weighting!.ValueAsString = SimilarityFeaturesDialogModel.GetSelectedFeaturesText(Operation.SimilarityFeatures);
			}
		}
	}
}
