/*
 * Builds the settings panel model for a neuron tracing operation. The constructor creates a
 * preview and a tools adapter. InitializeProperties then builds one property model per setting,
 * each with a PropertyChanged handler that writes the edited value into the operation.
 * OperationChanged works the other way: it copies every operation value back into the models and
 * recomputes visibility and ranges. The selected tracing method decides which rows are visible,
 * and the cell body input and its filter exist only when the operation is a TracingOperation.
 * Calculator tools run jobs synchronously on the UI thread against the current view and store
 * their result in the matching model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.tracing;
using calnera.analysis.tracing.neuronTracer;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;
using calnera.analysisui.settings;
using calnera.browser;
using calnera.browser.jobs;
// using Color = calnera.analysis.core.Color; // a type this code base lacks; the name is not used
using PixelType = calnera.ImageAbstraction.PixelType;

using static calnera.Browser;

namespace calnera.analysis.ui.tracing.neuronTracer
{
	/// <summary>
	/// Every member below reads the operation through the Tracing cast without a null check, so the
	/// operation passed in must implement ITracingOperation.
	/// </summary>
	internal class TracingViewModel : GenericViewModelBase<Operation>, IDisposable
	{
		// ------------------------------------------------------------------ constants & defaults

		private static readonly OptionItem<TracingMethods>[] TracingOptions =
		{
			new OptionItem<TracingMethods> { Value = TracingMethods.ThresholdBasedReconstructor, Name = "Threshold-based Reconstructor" },
			new OptionItem<TracingMethods> { Value = TracingMethods.ProbabilisticReconstructor, Name = "Probabilistic Reconstructor" },
		};

		/// <summary>
		/// Used both as the default tubularity local threshold and as the float-image tubularity
		/// sensitivity, so a value in 0..1.
		/// </summary>
		private const double DefaultTubularityThreshold = 0.1; // Suggested default value

		private const double DefaultCorrelationThreshold = 0.8; // Suggested default value

		/// <summary>
		/// Multiplied by the smallest pixel size in InitializeOperation, e.g. 0.25 × 0.4 = 0.1 for
		/// a 0.4 pixel.
		/// </summary>
		private const double DefaultSimplificationThreshold = 0.25; // Quarter pixel size

		/// <summary>
		/// Counted in pixels; InitializeOperation converts it to a length with the smallest pixel
		/// size, so 10 × 0.4 = 4.
		/// </summary>
		private const int DefaultMinLength = 10;

		/// <summary>
		/// Returns a tubularity sensitivity that is a tenth of the full intensity range of the
		/// pixel type: 255 × 0.1 = 25.5, 65535 × 0.1 = 6553.5, and likewise for UInt32, while float
		/// images get 0.1 directly.
		/// </summary>
		private static double DefaultTubularity( Extent extent )
		{
			// Suggested default values.
			if (extent == null)
			{
				// With no extent there is no pixel type to scale by, so a neutral 1 is returned.
				return 1;
			}
			switch (extent.PixelType)
			{
                case PixelType.UInt8:
                    return 25.5;

				case PixelType.UInt16:
					return 6553.5;

				case PixelType.UInt32:
					return 429496729.5;

				case PixelType.Float:
					return DefaultTubularityThreshold;

				// Unknown pixel types fall back to the 8-bit value.
				default:
					return 25.5;
			}
		}

		/// <summary>
		/// Converts the preference ratio into an intensity for the pixel type by truncating ratio ×
		/// max and adding one, e.g. a ratio of 0.1 on UInt8 gives (byte)25.5 = 25, then 26; float
		/// images use the ratio itself.
		/// </summary>
		public double DefaultThreshold( Extent extent )
		{
			if (extent == null)
			{
				return 1;
			}
			switch (extent.PixelType)
			{
				case PixelType.UInt8:
					// The cast truncates before the addition, so the result is always a whole
					// intensity step above the scaled value.
					return (byte)(TracingPreferences.DefaultThresholdRatio * byte.MaxValue) + 1;

				case PixelType.UInt16:
					return (ushort)(TracingPreferences.DefaultThresholdRatio * ushort.MaxValue) + 1;

				case PixelType.UInt32:
					return (uint)(TracingPreferences.DefaultThresholdRatio * uint.MaxValue) + 1;

				case PixelType.Float:
					return TracingPreferences.DefaultThresholdRatio;

				default:
					return 1;
			}
		}

		// ---------------------------------------------------------------- fields

		private OperationCacheStateValidator m_cacheValidator;

		private calnera.analysis.ui.preview.Preview m_preview;

		/// <summary>
		/// Receives the tools of every listed property model in InitializeProperties and is exposed
		/// as ToolModel.
		/// </summary>
		private ToolsAdapter m_toolsAdapter;

		/// <summary>
		/// Maps between the channel dropdown selection and the operation's channel port; the
		/// threshold tools also read it to know which channel the intensities refer to.
		/// </summary>
		private ChannelWithComponentAdapter m_channelAdapter;

		/// <summary>
		/// Created only for a TracingOperation, so it stays null for other tracing operations.
		/// </summary>
		private InputAdapter m_somaAdapter;

		private IntensityAdapter m_thresholdAdapter;

		/// <summary>
		/// Built last in InitializeProperties because it needs both the diameter range and min
		/// length models.
		/// </summary>
		private KernelAdapter m_kernelAdapter;

		private MultipleOptionsPropertyModel<ChannelIdentifierWithComponent> m_channel;

		private MultipleOptionsPropertyModel<InputIdentifier> m_soma;

		private OptionsPropertyModel<TracingMethods> m_method;

		private IntensityPropertyModel m_threshold;

		private KernelRangePropertyModel m_diameterRange;

		private DoublePropertyModel m_tubularitySensitivity;

		private SeparatorModel m_seedingSeparator;

		private DoublePropertyModel m_tubularityThreshold;

		private PercentagePropertyModel m_correlationThreshold;

		private SeparatorModel m_filterSeparator;

		/// <summary>
		/// Null unless the operation is a TracingOperation; it is then left out of Items.
		/// </summary>
		private BooleanPropertyModel m_keepOnlyTracesWithCellBody;

		private KernelPropertyModel m_minLength;

		// ---------------------------------------------------------------- constructor & overrides

		public TracingViewModel( Experiment experiment, Operation operation )
		: base(experiment, operation)
		{
			// TracingPreferences is static, so this handler keeps the view model reachable until
			// DisposeManaged removes it.
			TracingPreferences.PropertyChanged += TracingPreferences_PropertyChanged;
			m_cacheValidator = new OperationCacheStateValidator(operation);
			m_cacheValidator.CacheInvalidated += cacheValidator_Invalidated;

			// The cast yields null for an operation that is not preview aware, and that null is
			// handed to the preview as is.
			m_preview = new calnera.analysis.ui.preview.Preview(experiment, operation as IPreviewAwareOperation);
			m_toolsAdapter = new ToolsAdapter();

			// Must run after the preview is created, because the threshold adapter uses
			// m_preview.ViewerContext.
			InitializeProperties();
		}

		protected override void DisposeManaged()
		{
			base.DisposeManaged();

			// Adapters may be null if construction stopped partway, hence the null-conditional
			// calls.
			m_preview?.Dispose();
			m_toolsAdapter?.Dispose();

			m_channelAdapter?.Dispose();
			m_somaAdapter?.Dispose();
			m_thresholdAdapter?.Dispose();
			m_kernelAdapter?.Dispose();

			// Removing the static subscription is what lets the view model be collected once
			// disposed.
			TracingPreferences.PropertyChanged -= TracingPreferences_PropertyChanged;
			if (m_cacheValidator != null)
			{
				m_cacheValidator.CacheInvalidated -= cacheValidator_Invalidated;
				m_cacheValidator.Dispose();
				m_cacheValidator = null;
			}
		}

		/// <summary>
		/// Passing nulls and a default timepoint clears the histogram that CalculateApp2Threshold
		/// stores, so the next auto threshold computes a new one.
		/// </summary>
		private void cacheValidator_Invalidated( object sender, EventArgs e )
		{
			// Invalid Histogram forces recalculation
			Tracing.CacheHistogram(null, null, default);
		}

		/// <summary>
		/// Only the two preference keys below affect the operation's result; OperationChanged(null)
		/// then refreshes every model from the operation.
		/// </summary>
		private void TracingPreferences_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			switch (e.PropertyName)
			{
				case nameof(TracingPreferences.SimplificationThresholdRate):
				case nameof(TracingPreferences.MaxNumSmoothIterations):
					OperationChanged(null);
					break;
			}
		}

		// ------------------------------------------------------------------ properties

		public override IPreviewViewModel PreviewModel => m_preview;

		public override IToolsViewModel ToolModel => m_toolsAdapter;

		/// <summary>
		/// Null when the operation does not implement ITracingOperation.
		/// </summary>
		protected ITracingOperation Tracing => Operation as ITracingOperation;

		// ---------------------------------------------------------------- InitializeOperation

		public override void InitializeOperation()
		{
			// Port 0 is always connected; port 1 exists only on a TracingOperation, so it is
			// connected only in that case.
			SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);
			if (Tracing is TracingOperation)
			{
				SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[1], 1, 0);
			}
			SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.CUSTOM);

			// Defaults are derived from the primary input's extent; with no extent yet, the
			// operation keeps whatever defaults it already has.
			Extent extent = Operation.GetPrimaryInputPort().Extent;
			if (extent != null)
			{
				// The smallest axis of the pixel size scales the simplification error and minimum
				// length, while the diameters use the X size.
				double pixelSize = extent.PixelSize.Minimum;
				TracingSettings settings = TracingSettings.CreateDefault();
				settings.TubularitySensitivity = DefaultTubularity(extent);
				// For a pixel size of 0.5 this gives a diameter range of 1 to 7.5 in the same
				// units.
				settings.LowerDiameter = 2 * extent.PixelSize.X; // Suggested default value: 2 x pixel size
				settings.UpperDiameter = 15 * extent.PixelSize.X; // Suggested default value: 15 x pixel size
				settings.MaxSimplificationError = DefaultSimplificationThreshold * pixelSize;
				settings.TubularityThreshold = DefaultTubularityThreshold;
				settings.CorrelationThreshold = DefaultCorrelationThreshold;
				settings.MinLength = DefaultMinLength * pixelSize;
				settings.LowerThreshold = DefaultThreshold(extent);
				// All defaults are handed over in one settings object instead of being set one
				// property at a time.
				Tracing.UpdateDefaultSettings(settings);
			}
		}

		// ---------------------------------------------------------------- InitializeProperties

		private void InitializeProperties()
		{
			// MaximumNumberOfOptions = 1 limits the dropdown to a single channel, matching the
			// single Tracing.Channel shown as selected.
			m_channel = new MultipleOptionsPropertyModel<ChannelIdentifierWithComponent>
			{
				Id = nameof(Tracing.Channel), Name = nameof(Tracing.Channel),
				OptionType  = nameof(Tracing.Channel),
				Description = "Select channel used for Tracing.",
				MaximumNumberOfOptions = 1,
			};
			m_channelAdapter = new ChannelWithComponentAdapter(Tracing.ChannelPort, m_channel) { SelectedInputs = new[] { Tracing.Channel } };

			// When the selection changes, the adapter's chosen inputs are written to the channel
			// port.
			m_channel.PropertyChanged += Update(nameof(m_channel.SelectedTypedOptions), e =>
			{
				Tracing.ChannelPort.SetConnection(m_channelAdapter.SelectedInputs, true);
			});

			// Only a TracingOperation has a cell body input, so the soma model and its adapter are
			// created only here.
			if (Tracing is TracingOperation)
			{
				InputPort objectPort = Operation.GetPrimaryInputPort();
				m_soma = new MultipleOptionsPropertyModel<InputIdentifier>
				{
					Id = nameof(Operation.InputPorts), Name = "Cell body",
					OptionType  = "Input",
					Description = "Create segments automatically, e.g. with \" Blob Finder\", or import segments\n" +
								  "with \"Import Document Objects\" to be used as a starting point for tracing.",
					MaximumNumberOfOptions = 1,
				};


				// The soma selection is bound to port 0 and starts from the object tags already
				// connected to the primary input port.
				m_somaAdapter = new InputAdapter(Operation.InputPorts[0], m_soma) { SelectedInputs = objectPort.ObjectTags };
				m_soma.PropertyChanged += Update(nameof(m_soma.SelectedTypedOptions), e =>
				{
					objectPort.SetConnection(m_somaAdapter.SelectedInputs, true);
				});
			}

			m_method = new OptionsPropertyModel<TracingMethods>
			{
				Id = nameof(Tracing.TracingMethod),
				Name = nameof(Tracing.TracingMethod).Replace("Tracing", ""),
				Description = "Threshold-based Reconstructor uses a threshold to seperate foreground from background,\n" +
							  "to search for connected pixels, and to form paths.\n" +
							  "Probabilistic Reconstructor determines the local tubularity, searches for seed points,\n" +
							  "and detects and merges trace parts.\n" +
							  "For details see Help (F1).",
				AvailableTypedOptions = TracingOptions,
				SelectedTypedOption = TracingOptions.FindMatchingOrFirst(Tracing.TracingMethod),
			};
			// This handler is registered without a property name, and it calls OperationChanged so
			// that switching method toggles the visibility of every method-specific row.
			m_method.PropertyChanged += Update(e =>
			{
				Tracing.TracingMethod = m_method.SelectedTypedOption.Value;
				OperationChanged(nameof(Tracing.TracingMethod));
			});

			// Sub functions to initialize all specific properties.
			InitializeApp2Properties();
			InitializeAdvantraProperties();
			InitializeTracingProperties();

			// The two lists differ only in the soma and keep-only rows, which are null for other
			// operation types and must not be listed.
			if (Tracing is TracingOperation)
			{
				Items = new List<PropertyModelBase>
				{
					m_channel, m_soma, m_method,
					m_threshold, m_diameterRange, m_tubularitySensitivity, m_seedingSeparator, m_tubularityThreshold, m_correlationThreshold, m_filterSeparator, m_keepOnlyTracesWithCellBody, m_minLength,
				};
			}
			else
			{
				Items = new List<PropertyModelBase>
				{
					m_channel, m_method,
					m_threshold, m_diameterRange, m_tubularitySensitivity, m_seedingSeparator, m_tubularityThreshold, m_correlationThreshold, m_filterSeparator, m_minLength,
				};
			}
			// Collects the tools of every listed row, so a row missing from Items also has no
			// tools here.
			m_toolsAdapter.AddTools(Items);
			m_kernelAdapter = new KernelAdapter(Operation, Tracing.ChannelPort, m_diameterRange, m_minLength);
		}

		// ---------------------------------------------------------------- InitializeApp2Properties etc.

		private void InitializeApp2Properties()
		{
			// App2 Properties
			m_threshold = new IntensityPropertyModel
			{
				Id = nameof(Tracing.LowerThreshold),
				Name = nameof(Tracing.LowerThreshold).Replace("Lower", ""),
				Description = "Use this threshold to create generous foreground image.\n" +
							  "This threshold should result in over segmentation. Everything above the threshold will be used by the tracing algorithm.",
				SelectionRange = calnera.analysis.ui.wpf.SelectionRange.Above,
				IsVisible = Tracing.TracingMethod == TracingMethods.ThresholdBasedReconstructor,
				Value = Tracing.LowerThreshold,
			};
			m_threshold.Tools = new IToolModel[]
			{
				new IntensityToolModel(Operation, m_threshold, m_channelAdapter),
				ActionBasedToolModelFactory.CreateAutoCalculationTool(CalculateApp2Threshold, TracingPreferences.UseViewBoundsForAutoThreshold ? "Calculates the global threshold based on the current view." : "Calculates the global threshold based on the current timepoint", false, TracingPreferences.UseViewBoundsForAutoThreshold),
			};
			// The adapter links the threshold to the preview viewer and the selected channel,
			// which is why the preview and channel adapter must already exist.
			m_thresholdAdapter = new IntensityAdapter(m_preview.ViewerContext, m_threshold, m_channelAdapter, PropertyViewLayoutContainer, null);
			m_threshold.PropertyChanged += Update(nameof(m_threshold.Value), e =>
			{
				Tracing.LowerThreshold = m_threshold.Value;
			});
		}

		private void InitializeAdvantraProperties()
		{
			// AccessibleRangePercentage limits the diameter range to 30% of the kernel size scale.
			m_diameterRange = new KernelRangePropertyModel
			{
				Id = nameof(Tracing.UpperDiameter),
				Name = "Branch diameter",
				MinimumKernelSize = 1,
				MaximumKernelSize = TracingOperationLimits.MaxDiameter,
				Description = $"Enter the minimum and maximum branch diameter.\n" +
							  $"You can do this interactively using the measure tool next to this input field.",
				AccessibleRangePercentage = 0.3, 
				IsVisible = Tracing.TracingMethod == TracingMethods.ProbabilisticReconstructor,
				LowerKernelSizeInMicroMeters = Tracing.LowerDiameter,
				UpperKernelSizeInMicroMeters = Tracing.UpperDiameter,
			};
			m_diameterRange.Tools = new[] { new KernelToolModel(m_diameterRange) };
			// Edits to either end of the range raise a PropertyChanged with that end's name, and
			// only the matching operation diameter is updated.
			m_diameterRange.PropertyChanged += Update(e =>
			{
				switch (e.PropertyName)
				{
					case nameof(m_diameterRange.LowerKernelSizeInMicroMeters):
						Tracing.LowerDiameter = m_diameterRange.LowerKernelSizeInMicroMeters;
						break;

					case nameof(m_diameterRange.UpperKernelSizeInMicroMeters):
						Tracing.UpperDiameter = m_diameterRange.UpperKernelSizeInMicroMeters;
						break;
				}
			});

			// With no channel port or extent, the pixel type is Undefined and that value decides
			// the tubularity maximum.
			PixelType pixelType = Tracing.ChannelPort?.Extent?.PixelType ?? PixelType.Undefined;
			m_tubularitySensitivity = new DoublePropertyModel
			{
				Id = nameof(Tracing.TubularitySensitivity),
				Name = "Tubularity sensitivity",
				Description = $"This is an intensity value (depending on the range of dataset) which defines the tubularity of segmented dendrites.\n" +
							  $"The lower the value is the rougher the estimation is but keeps more details.\n" +
							  $"The higher the value is the estimation is more precise and smoother but you may lose smaller details.",
				Minimum = 0,
				Maximum = TracingOperationLimits.GetMaxTubularity(pixelType),
				IsVisible = Tracing.TracingMethod == TracingMethods.ProbabilisticReconstructor,
				Value = Tracing.TubularitySensitivity,
			};
			// The calculator works on the current view and uses the diameter settings already
			// stored in the operation.
			m_tubularitySensitivity.Tools = new[] { ActionBasedToolModelFactory.CreateAutoCalculationTool(() => CalculateTubularSensitivity(), "Calculates the tubularity sensitivity based on the current view and diameter settings", false, true) };
			m_tubularitySensitivity.PropertyChanged += Update(nameof(m_tubularitySensitivity.Value), e =>
			{
				Tracing.TubularitySensitivity = m_tubularitySensitivity.Value;
			});
			// The separators carry only visibility and follow the probabilistic method like the
			// rows they group.
			m_seedingSeparator = new SeparatorModel { Id = "Seeding", Name = "Seeding", IsVisible = Tracing.TracingMethod == TracingMethods.ProbabilisticReconstructor };
			m_tubularityThreshold = new DoublePropertyModel
			{
                Id = nameof(Tracing.TubularityThreshold),
				Name = "Tubularity local threshold",
				Description = "Use this local threshold to filter out local maxima for detecting the best seeds based on the tubularity map.\n" +
							  "Range is from 0..1.\n" +
							  "Use the calculator to calculate a useful suggestion based on the current view, tubularity sensitivity and the diameter range.",
				Minimum = 0,
				Maximum = 1,
				IsVisible = Tracing.TracingMethod == TracingMethods.ProbabilisticReconstructor,
				Value = Tracing.TubularityThreshold,
			};
			// The job's result is accepted only inside this model's 0..1 range.
			m_tubularityThreshold.Tools = new[] { ActionBasedToolModelFactory.CreateAutoCalculationTool(() => CalculateTubularityThreshold(), "Calculates the tubularity threshold based on the current view, the tubularity sensitivity and the diameter.", false, true) };
			m_tubularityThreshold.PropertyChanged += Update(nameof(m_tubularityThreshold.Value), e =>
			{
				Tracing.TubularityThreshold = m_tubularityThreshold.Value;
			});
			// The percentage model holds a fraction, e.g. 0.8 for the 80% default, and writes that
			// fraction back unchanged.
			m_correlationThreshold = new PercentagePropertyModel
			{
				Id = nameof(Tracing.CorrelationThreshold),
				Name = "Seed filter",
				Description = "Filter out seeds. The lower the value the more seeds will remain.\n" +
						  "0% applies no filter and all already detected seeds pass through this step which may take much more time.",
				IsVisible = Tracing.TracingMethod == TracingMethods.ProbabilisticReconstructor,
				PercentageValue = Tracing.CorrelationThreshold,
			};
			m_correlationThreshold.PropertyChanged += Update(nameof(m_correlationThreshold.PercentageValue), e =>
			{
				Tracing.CorrelationThreshold = m_correlationThreshold.PercentageValue;
			});
			m_filterSeparator = new SeparatorModel { Id = "Seeding", IsVisible = Tracing.TracingMethod == TracingMethods.ProbabilisticReconstructor };
		}

		private void InitializeTracingProperties()
		{
			// Null for other ITracingOperation types, in which case the keep-only option is not
			// created.
			TracingOperation tracing = Tracing as TracingOperation;

			// Tracing Properties
			if (tracing != null)
			{
				m_keepOnlyTracesWithCellBody = new BooleanPropertyModel
				{
					Id = nameof(tracing.KeepOnlyTracesWithCellBody), Name = "Keep only neurites connected to a cell body",
					Description = "During tracing all potential traces will be detected. \r\n" +
								  "If this option is selected, only those traces connected to the cell body are kept, the rest are filtered out.\r\n" +
								  "Preview always shows all detected traces.",
					Value = tracing.KeepOnlyTracesWithCellBody,
				};
				m_keepOnlyTracesWithCellBody.PropertyChanged += Update(nameof(m_keepOnlyTracesWithCellBody.Value), e =>
				{
					tracing.KeepOnlyTracesWithCellBody = m_keepOnlyTracesWithCellBody.Value;
				});
			}

			// Visible for both methods; its maximum is the larger image side from
			// DefaultMaxLength, and AccessibleRangePercentage = 0.2 keeps it within 20% of that
			// scale, as the description says.
			m_minLength = new KernelPropertyModel
			{
				Id = nameof(Tracing.MinLength),
				Name = "Min. terminal section length",
				Description = $"Any terminal section with a length smaller than this value will be filtered out.\n" +
							  $"You can use this filter to remove short false detected terminal sections\n" +
							  $"which might occur due to the presence of spines or an elongated PSF.\n" +
							  $"A value between 0 (no filter) and 20% of the image extent is accepted.",
				MinimumKernelSize = 0,
				MaximumKernelSize = DefaultMaxLength(),
				AccessibleRangePercentage = 0.2, 
				KernelSizeInMicroMeters = Tracing.MinLength,
			};
			m_minLength.Tools = new IToolModel[] { new KernelToolModel(m_minLength) };
			m_minLength.PropertyChanged += Update(nameof(m_minLength.KernelSizeInMicroMeters), e =>
			{
				Tracing.MinLength = m_minLength.KernelSizeInMicroMeters;
			});
		}

		/// <summary>
		/// Pulls every operation value back into the models; the channel is refreshed first so that
		/// any change of pixel type or extent is picked up by the ranges computed below.
		/// </summary>
		protected override void OperationChanged( string propertyName )
		{
			m_channelAdapter.SelectedInputs = new[] { Tracing.Channel };
            // These two models exist only for a TracingOperation, matching the condition under
            // which they were created.
            if (Operation is TracingOperation tracing)
			{
				m_somaAdapter.SelectedInputs = tracing.GetPrimaryInputPort().ObjectTags;
				m_keepOnlyTracesWithCellBody.Value = tracing.KeepOnlyTracesWithCellBody;
			}

			m_method.SelectedTypedOption = TracingOptions.FindMatchingOrFirst(Tracing.TracingMethod);

			m_threshold.IsVisible = Tracing.TracingMethod == TracingMethods.ThresholdBasedReconstructor;
			m_threshold.Value = Tracing.LowerThreshold;
			
			m_diameterRange.IsVisible = Tracing.TracingMethod == TracingMethods.ProbabilisticReconstructor;
			m_diameterRange.LowerKernelSizeInMicroMeters = Tracing.LowerDiameter;
			m_diameterRange.UpperKernelSizeInMicroMeters = Tracing.UpperDiameter;

			// Recomputed because a new channel can change the pixel type, and with it the allowed
			// tubularity sensitivity.
			PixelType pixelType = Tracing.ChannelPort?.Extent?.PixelType ?? PixelType.Undefined;
			m_tubularitySensitivity.Maximum = TracingOperationLimits.GetMaxTubularity(pixelType);
			m_tubularitySensitivity.IsVisible = Tracing.TracingMethod == TracingMethods.ProbabilisticReconstructor;
			m_tubularitySensitivity.Value = Tracing.TubularitySensitivity;
			m_seedingSeparator.IsVisible = m_filterSeparator.IsVisible = Tracing.TracingMethod == TracingMethods.ProbabilisticReconstructor;
			m_tubularityThreshold.IsVisible = Tracing.TracingMethod == TracingMethods.ProbabilisticReconstructor;
			m_tubularityThreshold.Value = Tracing.TubularityThreshold;
			m_correlationThreshold.IsVisible = Tracing.TracingMethod == TracingMethods.ProbabilisticReconstructor;
			m_correlationThreshold.PercentageValue = Tracing.CorrelationThreshold;
			// The maximum is refreshed before the value so that the length is set against the
			// current channel's extent.
			m_minLength.MaximumKernelSize = DefaultMaxLength();
			m_minLength.KernelSizeInMicroMeters = Tracing.MinLength;
		}

		// ------------------------------------------------------------------ calculate helpers

		public int DefaultMaxLength()
		{
			// Uses the complete bounds of the channel extent, across all positions rather than the
			// current view.
			var bounds = Tracing?.ChannelPort?.Extent?.CompleteBounds;
			// Returns the larger side, e.g. 2048 for a 2048 × 1024 image, or 1000 when no extent
			// is known.
			return !bounds.HasValue ? 1000 : Math.Max(bounds.Value.SizeX, bounds.Value.SizeY);
		}

		private void CalculateTubularSensitivity()
		{
			// Each check below returns silently: with no open document, no extent found for the
			// pipeline, or an invalid view location, nothing is calculated.
			var context = m_preview.ViewerContext.Context?.getStackViewModel();
			if (context?.getDocument() == null)
			{
				return;
			}
			if (Compatibility.FindExtent(Operation.Pipeline, context.getDocument(), context.getScope()) == null)
			{
				return;
			}
			Rectangle viewBounds = context.getViewBounds();
			// The view rectangle is rebased to the origin so that the whole visible area is mapped
			// to image coordinates.
			ImageStackLocation location = context.TransformViewerRectangle(new Rectangle(0, 0, viewBounds.Width, viewBounds.Height));
			if (location.IsInvalid)
			{
				return;
			}
			// Start and end are the same plane and the same tick, so the job sees one 2D slice of
			// the current view.
			var bounds4d = new Bounds4D(location.Bounds, (int)context.getPlane(), (int)context.getPlane(), (int)context.getTick(), (int)context.getTick());
			AdvantraTubularitySensitivityCalculationJob calculationJob = new AdvantraTubularitySensitivityCalculationJob(m_preview.ViewerContext.Context, Operation, bounds4d) { Name = "Calculating tubularity sensitivity" };
			// The job runs synchronously on the UI thread, so its Result and Threshold can be read
			// right after scheduling.
			JobManager.schedule(calculationJob, JobSchedulingFlags.UIThread_Execute_Synchronous);
			if (calculationJob.Result == JobResult.Completed)
			{
				// A result outside the model's range is reported and the current value is kept.
				if (calculationJob.Threshold < m_tubularitySensitivity.Minimum || calculationJob.Threshold > m_tubularitySensitivity.Maximum)
				{
					MessageBox.Show("The current view doesn't contain enough information to calculate the tubularity sensitivity.");
					return;
				}
				m_tubularitySensitivity.Value = calculationJob.Threshold;
			}
		}

		/// <summary>
		/// Follows the same steps as CalculateTubularSensitivity but runs the threshold job and
		/// checks against the 0..1 range.
		/// </summary>
		private void CalculateTubularityThreshold()
		{
			var context = m_preview.ViewerContext.Context?.getStackViewModel();
			if (context?.getDocument() == null)
			{
				return;
			}
			if (Compatibility.FindExtent(Operation.Pipeline, context.getDocument(), context.getScope()) == null)
			{
				return;
			}
			Rectangle viewBounds = context.getViewBounds();
			ImageStackLocation location = context.TransformViewerRectangle(new Rectangle(0, 0, viewBounds.Width, viewBounds.Height));
			if (location.IsInvalid)
			{
				return;
			}
			var bounds4d = new Bounds4D(location.Bounds, (int)context.getPlane(), (int)context.getPlane(), (int)context.getTick(), (int)context.getTick());
			AdvantraTubularityThresholdCalculationJob calculationJob = new AdvantraTubularityThresholdCalculationJob(m_preview.ViewerContext.Context, Operation, bounds4d) { Name = "Calculating tubularity threshold" };
			JobManager.schedule(calculationJob, JobSchedulingFlags.UIThread_Execute_Synchronous);
			if (calculationJob.Result == JobResult.Completed)
			{
				if (calculationJob.Threshold < m_tubularityThreshold.Minimum || calculationJob.Threshold > m_tubularityThreshold.Maximum)
				{
					MessageBox.Show("The current view doesn't contain enough information to calculate the tubularity threshold.");
					return;
				}
				m_tubularityThreshold.Value = calculationJob.Threshold;
			}
		}

		/// <summary>
		/// Only a viewer context is required here; the job itself reads the operation and the view.
		/// </summary>
		private void CalculateApp2Threshold()
		{
			if (m_preview.ViewerContext.Context == null)
			{
				return;
			}
			App2ThresholdCalculatorJob calculationJob = new App2ThresholdCalculatorJob(Tracing, m_preview.ViewerContext.Context);
			JobManager.schedule(calculationJob, JobSchedulingFlags.UIThread_Execute_Synchronous);
			if (calculationJob.Result == JobResult.Completed)
			{
				// A histogram computed for the whole timepoint is cached with its channel and
				// timepoint for reuse, while one limited to the view bounds is not cached; cache
				// invalidation clears it again.
				if (!TracingPreferences.UseViewBoundsForAutoThreshold)
				{
					Tracing.CacheHistogram(calculationJob.Histogram, calculationJob.Channel, calculationJob.Timepoint);
				}
				// Setting the model value raises its handler, which writes the threshold into the
				// operation.
				m_threshold.Value = calculationJob.Threshold;
			}
		}
	}
}
