/*
 * Builds the property panel for a deep-learning semantic segmentation operation and keeps it in
 * step with that operation. The model comes either from a local model file or from a cloud AI
 * model store whose models are held locally. InitializeProperties creates every property model
 * from the operation's current values and wires handlers that write user edits back into the
 * operation. OperationChanged and its two Update helpers work the other way: they push operation
 * state into the existing models and recompute visibility, channel bounds and overlap limits.
 * Picking a model file or a store model starts an async load that disables the selectors, reads
 * metadata on a worker thread, applies it on the UI thread and reconnects the input port for the
 * model's channel count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

using calnera.analysis.core;
using calnera.analysis.operations.dl;
using calnera.analysis.utils;
using calnera.analysis.DL.docker;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.analysisui.settings;
// using calnera.analysisui.utils; (no such namespace; nothing of it is used here)
using calnera.analysisui.viewpanel;

namespace calnera.analysis.ui.dl
{
	using ContainerApps.AiModels.Data;

	internal class DLSegmentationViewModel : GenericViewModelBase<DLSegmentationOperation>
	{
		public static int
			DefaultMaximumOverlap = 255;

		/// <summary>
		/// The two model sources. Everywhere below, the code only tests whether ModelType equals
		/// ONNXSemantic, so any other value takes the store-based branch and shows m_modelId
		/// instead of m_modelFilePath.
		/// </summary>
		public static readonly OptionItem<DLModelTypes>[]
			DLSegTypes = new[] {
				new OptionItem<DLModelTypes> {
					Name = "ONNX or CZANN file (Semantic)",
					Value = DLModelTypes.ONNXSemantic
				},
				new OptionItem<DLModelTypes> {
					Name = "calnera Cloud AI model store",
					Value = DLModelTypes.ContainerInstance
				}
			};

		/// <summary>
		/// Of these modes, only Manual makes m_normalizationRange visible. The other modes leave
		/// the range picker hidden.
		/// </summary>
		public static readonly OptionItem<DLNormalizationMode>[]
			NormalizationItems = new[]
				{
					new OptionItem<DLNormalizationMode>()
					{
						Name = "Full range",
						Value = DLNormalizationMode.FullRange
					},
					new OptionItem<DLNormalizationMode>()
					{
						Name = "Data range",
						Value = DLNormalizationMode.DataRangeGlobal
					},
					new OptionItem<DLNormalizationMode>()
					{
						Name = "Data range per time point",
						Value = DLNormalizationMode.DataRangeTimePoint
					},
					new OptionItem<DLNormalizationMode>()
					{
						Name = "Manual",
						Value = DLNormalizationMode.Manual
					},
				};

		/// <summary>
		/// Only BestClassAboveThreshold makes m_labelingThreshold visible, and only while the
		/// method selector itself is visible.
		/// </summary>
		public static readonly OptionItem<SemanticThresholdMethod>[]
			SemanticThresholdMethods = new[]
				{
					new OptionItem<SemanticThresholdMethod>()
					{
						Name = "Auto",
						Value = SemanticThresholdMethod.Auto
					},
					new OptionItem<SemanticThresholdMethod>()
					{
						Name = "Best class",
						Value = SemanticThresholdMethod.BestClass
					},
					new OptionItem<SemanticThresholdMethod>()
					{
						Name = "Best class above threshold",
						Value = SemanticThresholdMethod.BestClassAboveThreshold
					}
				};

		/// <summary>
		/// Supplies the ViewerContext used by the normalization intensity adapter and by
		/// OpenDockerManager.
		/// </summary>
		private Preview
			m_preview;

		/// <summary>
		/// Receives the tools of every property model in Items once InitializeProperties has built
		/// them.
		/// </summary>
		private ToolsAdapter
			m_toolsAdapter;

		/// <summary>
		/// Disabled while either model load runs, so the source cannot change mid-load.
		/// </summary>
		private OptionsPropertyModel<DLModelTypes> m_modelType;

		private FilePropertyModel m_modelFilePath;
		/// <summary>
		/// Its minimum and maximum option counts are both set to the model's channel count when
		/// that count is known. Otherwise they stay at 1 and Int32.MaxValue.
		/// </summary>
		private MultipleOptionsPropertyModel<ChannelIdentifierWithComponent>
			m_channels;

		private OptionsPropertyModel<DLNormalizationMode> m_normalization;
		private IntensityRangePropertyModel m_normalizationRange;

		private SeparatorModel m_modelInfoSeparator;
		/// <summary>
		/// Toggles IsActive, not visibility, of the three overlap fields and m_inputRange.
		/// </summary>
		private BooleanPropertyModel
			m_customizeSettings;
		private IntegerPropertyModel
			m_minOverlapX,
			m_minOverlapY,
			m_minOverlapZ;
		private DoubleRangePropertyModel
			m_inputRange;

		private SeparatorModel
			m_labelingSeparator;
		private OptionsPropertyModel<SemanticThresholdMethod>
			m_labelingMethod;
		private DoublePropertyModel
			m_labelingThreshold;
 
		/// <summary>
		/// Its options come from GetModelOptions and are rebuilt by RefreshModelList and
		/// UpdateContainerSegmentationProperties.
		/// </summary>
		private OptionsPropertyModel<Guid>
			m_modelId;
		private BooleanPropertyModel m_storeConfidenceFeature;

		/// <summary>
		/// Converts between Operation.Channels and the m_channels selection. The intensity tool and
		/// adapter of the normalization range also receive it, so it must exist before
		/// InitializeONNXProperties runs.
		/// </summary>
		private ChannelWithComponentAdapter m_channelsAdapter;
		private IntensityAdapter m_normalizationRangeAdapter;

		private OperationCacheStateValidator
			m_cacheValidator;

		public override IPreviewViewModel
			PreviewModel => m_preview;

		public override IToolsViewModel
			ToolModel => m_toolsAdapter;

		/// <summary>
		/// Preview, tools adapter and cache validator are created before InitializeProperties,
		/// because property setup reads m_preview.ViewerContext and ends by handing Items to
		/// m_toolsAdapter.
		/// </summary>
		public DLSegmentationViewModel (
			Experiment experiment,
			DLSegmentationOperation operation)
			: base(experiment, operation)
		{
			m_preview = new Preview(experiment, operation)
			{
				UseOutputStyle = true,
				ShowMultipleOutputColorsWarning = true
			};
			m_toolsAdapter = new ToolsAdapter();

			m_cacheValidator = new OperationCacheStateValidator(Operation);
			m_cacheValidator.CacheInvalidated += cacheValidator_Invalidated;

			InitializeProperties();
		}

		/// <summary>
		/// Wires the primary input port for one channel and seeds the normalization range from the
		/// input pixel type. For example, UInt8 gives 0..255, UInt16 gives 0..65535 and UInt32
		/// gives 0..4294967295. Float32 and any other type give 0..1. If the port has no extent,
		/// the range keeps its current values.
		/// </summary>
		public override void InitializeOperation ()
		{
			SettingsControlGeneralInitializations.ConnectInputPort(
				Operation.InputPorts[0], 1);

			var extent = Operation.GetPrimaryInputPort ()?.Extent;
			if (extent != null)
			{
				double
					minNorm = 0,
					maxNorm = 1;
				switch (extent.PixelType)
				{
					case ImageAbstraction.PixelType.UInt8:
						maxNorm = 255;
						break;
					case ImageAbstraction.PixelType.UInt16:
						maxNorm = 65535;
						break;
					case ImageAbstraction.PixelType.UInt32:
						maxNorm = 4294967295;
						break;
					case ImageAbstraction.PixelType.Float32:
					default:
						maxNorm = 1;
						break;
				}

				Operation.MinNormalization = minNorm;
				Operation.MaxNormalization = maxNorm;
			}
		}

		/// <summary>
		/// The validator is unsubscribed before disposal and then set to null, so a second call
		/// skips it. The remaining members are disposed when present.
		/// </summary>
		protected override void DisposeManaged ()
		{
			base.DisposeManaged ();

			if (m_cacheValidator != null) {
				m_cacheValidator.CacheInvalidated -= cacheValidator_Invalidated;
				m_cacheValidator.Dispose ();
				m_cacheValidator = null;
			}
			if (m_preview != null) {
				m_preview.Dispose ();
			}
			if (m_toolsAdapter != null) {
				m_toolsAdapter.Dispose ();
			}
			if (m_channelsAdapter != null) {
				m_channelsAdapter.Dispose ();
			}
			if (m_normalizationRangeAdapter != null) {
				m_normalizationRangeAdapter.Dispose ();
			}
		}

		#region Event Handlers

		/// <summary>
		/// Fired by the validator; drops the operation's cached extrema.
		/// </summary>
		private void cacheValidator_Invalidated (object sender, EventArgs e)
		{
			Operation.CleanExtremaCache ();
		}

		/// <summary>
		/// Clears the old metadata before reloading. The load is started without awaiting it, so
		/// this handler returns at once.
		/// </summary>
		private void Update_ModelFilePath_ValueAsString (
			PropertyChangedEventArgs args)
		{
			Operation.ONNXModelMetadata = null;
			AsyncLoadONNXModel();
		}

		/// <summary>
		/// Captures the path and source at entry so a result can be discarded if the user changed
		/// either one during the load. BeginLoadingModel and EndLoadingModel bracket the work, and
		/// the finally block runs EndLoadingModel and re-enables both selectors even when
		/// ModelMetaData.Load throws.
		/// </summary>
		private async Task AsyncLoadONNXModel()
		{
			var modelFilePath = m_modelFilePath?.ValueAsString;
			DLModelTypes? modelSource = m_modelType?.SelectedTypedOption.Value;

			if (m_modelFilePath != null)
			{
				m_modelFilePath.IsEnabled = false;
			}

			if (m_modelType != null)
			{
				m_modelType.IsEnabled = false;
			}

			Operation.BeginLoadingModel();

			try
			{
				// The metadata read runs on a worker thread. Everything that touches the operation
				// or the property models afterwards goes through BrowserUI.RunAsync.
				ModelMetaData md = await Task.Run(() =>
				{
					return ModelMetaData.Load(modelFilePath);
				});

				await calnera.BrowserUI.RunAsync(() =>
				{
					// A stale result is dropped here. For example, if the path changed from a.onnx
					// to b.onnx while a.onnx was loading, a.onnx's metadata is never applied, and
					// b.onnx's own load applies its metadata.
					if (m_modelFilePath?.ValueAsString != modelFilePath ||
						m_modelType?.SelectedTypedOption.Value != modelSource)
					{
						return;
					}

					Operation.SetONNXModelInfo(modelFilePath, md, true, true);

					int nbrOfChannels = 0;
					// Reads back what SetONNXModelInfo stored on the operation, instead of using
					// md, before sizing the port.
					ModelMetaData metaData = Operation.ONNXModelMetadata;
					if (metaData != null)
					{
						if (!metaData.ResultStatus.IsError)
						{
							nbrOfChannels = metaData.InputShape.C;
							// Math.Max keeps at least one connected channel. A model reporting C =
							// 0 still gets 1, while C = 3 connects 3.
							SettingsControlGeneralInitializations
								.ConnectInputPort(Operation.InputPorts[0], Math.Max(1, nbrOfChannels));
						}
					}
				});
			}
			finally
			{
				await calnera.BrowserUI.RunAsync(() =>
				{
					Operation.EndLoadingModel();

					if (m_modelFilePath != null)
					{
						m_modelFilePath.IsEnabled = true;
					}

					if (m_modelType != null)
					{
						m_modelType.IsEnabled = true;
					}
				});
			}
		}

		/// <summary>
		/// Writes the chosen mode and shows the manual range only for Manual, and only while the
		/// normalization selector itself is visible.
		/// </summary>
		private void Update_NormalizationRange_Value (PropertyChangedEventArgs args)
		{
			Operation.Normalization = m_normalization.SelectedTypedOption.Value;
			if (m_normalizationRange != null)
			{
				m_normalizationRange.IsVisible =
					m_normalization.IsVisible &&
					Operation.Normalization == DLNormalizationMode.Manual;
			}
		}

		/// <summary>
		/// Subscribed without a property name. The switch maps LowerValue and UpperValue to the
		/// operation and ignores any other property.
		/// </summary>
		private void Update_NormalizationValueRange (PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(m_normalizationRange.LowerValue):
					Operation.MinNormalization = m_normalizationRange.LowerValue;
					break;
				case nameof(m_normalizationRange.UpperValue):
					Operation.MaxNormalization = m_normalizationRange.UpperValue;
					break;
			}
		}

		/// <summary>
		/// Only activates or deactivates the overlap and input-range fields. Their values stay in
		/// the operation whether or not customization is on.
		/// </summary>
		private void Update_CustomizeSettings_Value (PropertyChangedEventArgs args)
		{
			Operation.CustomizeSettings = m_customizeSettings.Value;
			if (m_minOverlapX != null)
			{
				m_minOverlapX.IsActive = Operation.CustomizeSettings;
			}
			if (m_minOverlapY != null)
			{
				m_minOverlapY.IsActive = Operation.CustomizeSettings;
			}
			if (m_minOverlapZ != null)
			{
				m_minOverlapZ.IsActive = Operation.CustomizeSettings;
			}
			if (m_inputRange != null)
			{
				m_inputRange.IsActive = Operation.CustomizeSettings;
			}
		}

		private void Update_MinOverlapX_Value (PropertyChangedEventArgs args)
		{
			Operation.MinOverlapX = m_minOverlapX.Value;
		}

		private void Update_MinOverlapY_Value (PropertyChangedEventArgs args)
		{
			Operation.MinOverlapY = m_minOverlapY.Value;
		}

		private void Update_MinOverlapZ_Value (PropertyChangedEventArgs args)
		{
			Operation.MinOverlapZ = m_minOverlapZ.Value;
		}

		/// <summary>
		/// Same pattern as the normalization range: the bounds go to MinValue and MaxValue, and
		/// other property names are ignored.
		/// </summary>
		private void Update_InputThreshold_Value (PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(m_inputRange.LowerValue):
					Operation.MinValue = m_inputRange.LowerValue;
					break;
				case nameof(m_inputRange.UpperValue):
					Operation.MaxValue = m_inputRange.UpperValue;
					break;
			}
		}

		/// <summary>
		/// The threshold field is shown only for BestClassAboveThreshold while the method selector
		/// is visible, mirroring the rule in UpdateONNXProperties.
		/// </summary>
		private void Update_Labeling_Method (PropertyChangedEventArgs e)
		{
			Operation.LabelingMethod = m_labelingMethod.SelectedTypedOption.Value;
			if (m_labelingThreshold != null)
			{
				m_labelingThreshold.IsVisible =
					m_labelingMethod.IsVisible &&
					Operation.LabelingMethod == SemanticThresholdMethod.BestClassAboveThreshold;
			}
		}

		private void Update_Labeling_Threshold (PropertyChangedEventArgs e)
		{
			Operation.LabelingThreshold = m_labelingThreshold.Value;
		}

		#endregion Event Handlers

		private void InitializeAIModelStore ()
		{
			// This will actually open the "AI Model Store Viewing Access"
			// when no credentials are available.
			// The result is ignored because either it works and AiModelSupportProvider can be used,
			// or it does not work and a message has been shown

			if (AiModelSupportProvider.AiModelSupport == null ||
				!AiModelSupportProvider.AiModelSupport.IsInitialized)
			{
				var initAiModelStore = new InitAiModelStoreDilaog(initOnly: true);
				calnera.BrowserUI.WindowManager.ShowDialog(initAiModelStore);
			}
		}

		#region Initializing properties

		/// <summary>
		/// Channel bounds default to 1..Int32.MaxValue and stay hidden when the source is
		/// file-based but no path is set.
		/// </summary>
		private void InitializeProperties ()
		{
			bool
				isChannelPropertiesVisible = false;
			int
				minChannels = 1,
				maxChannels = Int32.MaxValue;

			m_modelType = new OptionsPropertyModel<DLModelTypes>()
			{
				Id = "ModelType",
				Name = "Model source",
				Description =
					"Select between DL model types to be used for segmentation." +
					"\r\nFor more info see Help (F1).",
				AvailableTypedOptions = DLSegTypes,
				SelectedTypedOption = DLSegTypes.FindMatchingOrFirst(Operation.ModelType)
			};
			// Switching source may first show the store initialization dialog. The handler then
			// writes the type and calls OperationChanged so visibility, channel bounds and model
			// options follow the new source.
			m_modelType.PropertyChanged += Update (nameof (m_modelType.SelectedTypedOption), _ => 
			{
				InitializeAIModelStore();
				Operation.ModelType = m_modelType.SelectedTypedOption.Value;
				OperationChanged(nameof(Operation.ModelType));
            });

			if (Operation.ModelType == DLModelTypes.ONNXSemantic &&
				(!string.IsNullOrEmpty (Operation.ModelFilePath)))
			{
				isChannelPropertiesVisible = true;

				var metaData = Operation.ONNXModelMetadata;
				// With no usable metadata, the current channel count pins the bounds. For example,
				// two channels already selected and an unreadable model give a min and max of 2.
				int nbrOfChannels =
					metaData == null || metaData.ResultStatus.IsError
						? Operation.Channels.Length
						: metaData.InputShape.C;
				minChannels = nbrOfChannels;
				maxChannels = nbrOfChannels;
			}
			else if (Operation.ModelType != DLModelTypes.ONNXSemantic)
			{
				InitializeAIModelStore();
				// The count is null when metadata exists but ChannelStructure is null. In that
				// case the bounds stay at 1..Int32.MaxValue.
				int? channelsCount = Operation.AIModelMetadata==null ?
					Operation.Channels.Length :
					Operation.AIModelMetadata.ChannelStructure?.Length;
				isChannelPropertiesVisible = true;
				if (channelsCount.HasValue)
				{
					minChannels = maxChannels = channelsCount.Value;
				}
			}

			m_channels = new MultipleOptionsPropertyModel<ChannelIdentifierWithComponent> ()
			{
				Id = "Channels",
				Name = "Channels",
				OptionType = "Channel",
				Description = "Channels to be used for segmentation.",
				MinimumNumberOfOptions = minChannels,
				MaximumNumberOfOptions = maxChannels,
				AllowDuplicates = true,
                IsVisible = isChannelPropertiesVisible,
			};
			// SelectedInputs is seeded from the operation before the handler below is attached.
			// Selection edits then flow back through the adapter into Operation.Channels.
			m_channelsAdapter = new ChannelWithComponentAdapter (
                Operation.GetPrimaryInputPort (), m_channels)
			{
				SelectedInputs = Operation.Channels
			};
			m_channels.PropertyChanged += Update (
				nameof (m_channels.SelectedTypedOptions),
				_ => 
				{
				Operation.Channels = m_channelsAdapter.SelectedInputs;
			});

			// Must follow m_channelsAdapter's creation, because the normalization range's tool and
			// adapter take that adapter.
			InitializeONNXProperties ();

            InitializeContainerSegmentationProperties();

			// Built after both initializers, since the fields listed here are assigned inside them
			// and would otherwise still be null.
			Items = new PropertyModelBase[]
				{
					m_modelType,
					m_modelFilePath,
					m_modelId,
					m_channels,
					m_normalization,
					m_normalizationRange,
					m_modelInfoSeparator,
					m_customizeSettings,
					m_minOverlapX, m_minOverlapY, m_minOverlapZ,
					m_inputRange,
					m_labelingSeparator,
					m_labelingMethod,
					m_labelingThreshold,
					m_storeConfidenceFeature
				};
			m_toolsAdapter.AddTools (Items);
		}

		/// <summary>
		/// When a valid model is loaded, each overlap limit is half the model input size,
		/// truncated. The field maximum is that half minus one, so an input of 256 by 256 allows
		/// overlaps of 0..127. Without usable metadata the limit is Int32.MaxValue - 1.
		/// </summary>
		private void InitializeONNXProperties ()
		{
			bool
				visible = false;
			int
				overlapXMaxValue = Int32.MaxValue,
				overlapYMaxValue = Int32.MaxValue,
				overlapZMaxValue = Int32.MaxValue;

			bool is3D = false;

			if (Operation.ModelType == DLModelTypes.ONNXSemantic &&
				(!string.IsNullOrEmpty (Operation.ModelFilePath)))
			{
				visible = true;
				var metaData = Operation.ONNXModelMetadata;
				if (metaData != null &&
					!metaData.ResultStatus.IsError)
				{
					overlapXMaxValue = (int)((metaData.InputShape.X) * 0.5);
					overlapYMaxValue = (int)((metaData.InputShape.Y) * 0.5);
					overlapZMaxValue = (int)((metaData.InputShape.Z) * 0.5);
					is3D = metaData.Is3D;
				}
			}

			// The file filter is chosen by Operation.UseProtoBuf. The field is shown for the
			// file-based source even before a path is set, unlike the controls controlled by
			// visible.
			m_modelFilePath = new FilePropertyModel()
			{
				Id = "ModelFilePath",
				Name = "Model",
				Description = "Enter the path to a deep learning model.",
				Filter = Operation.UseProtoBuf ? "Protocol Buffer (*.pb)|*.pb" : "DeepLearning Models (*.onnx,*.czmodel,*.czseg,*.czann)|*.onnx;*.czmodel;*.czseg;*.czann|All Files(*.*)|*.*",
				ValueAsString = Operation.ModelFilePath,
				IsExport = false,
				IsVisible = Operation.ModelType == DLModelTypes.ONNXSemantic
			};
			m_modelFilePath.PropertyChanged += Update (
				nameof (m_modelFilePath.ValueAsString),
				Update_ModelFilePath_ValueAsString);

			m_normalization = new OptionsPropertyModel<DLNormalizationMode>()
			{
				Id = "Normalization",
				Name = "Normalization",
				Description = "Select a normalization range to apply before inference." +
				"\r\nFull range uses the intensity range of the input data pixel type, " +
				"e.g. for 8bit it is [0,255]." +
				"\r\nData range uses the minimum and maximum values of input data over all timepoints. " +
				"\r\nData range per timepoint, uses the minimum and maximum values of input data per timepoint." +
				"\r\nManual allows users to select any desired range using the picker to be used for all channels and timepoints.",
				IsAdvanced = true,
				AvailableTypedOptions = NormalizationItems,
				SelectedTypedOption = NormalizationItems.FindMatchingOrFirst(Operation.Normalization),
				IsVisible = visible
			};
			m_normalization.PropertyChanged += Update (
				nameof(m_normalization.SelectedTypedOption),
				Update_NormalizationRange_Value);

			m_normalizationRange = new IntensityRangePropertyModel ()
			{
				Id = "MaxNormalization",
				Name = "Range",
				Description =
					"Enter the intensity range distribution manually to use" +
					" the same range over multiple timepoint/imagesets.",
				IsAdvanced = true,
				IsVisible = visible && Operation.Normalization == DLNormalizationMode.Manual,
				LowerValue = Operation.MinNormalization,
				UpperValue = Operation.MaxNormalization
			};

			// The intensity tool shares m_channelsAdapter, so it works on the channels currently
			// selected for the model.
			m_normalizationRange.Tools = new IToolModel [] {
				new IntensityToolModel(Operation, m_normalizationRange, m_channelsAdapter)
			};
			m_normalizationRange.PropertyChanged += Update (Update_NormalizationValueRange);
			m_normalizationRangeAdapter = new IntensityAdapter (
				m_preview.ViewerContext,
				m_normalizationRange,
				m_channelsAdapter,
				PropertyViewLayoutContainer);

			m_modelInfoSeparator = new SeparatorModel
			{
				Id = "m_modelInfoSeparator",
				Name = string.Empty,
				IsAdvanced = true,
				IsVisible = visible
			};

			m_customizeSettings = new BooleanPropertyModel()
			{
				Id = "CustomizeSettings",
				Name = "Customize model settings",
				Description = "Check this to customize the input range and minimun overlap used by the model.",
				IsAdvanced = true,
				IsVisible = visible,
				Value = Operation.CustomizeSettings,
			};
			m_customizeSettings.PropertyChanged += Update (
				nameof (m_customizeSettings.Value),
				Update_CustomizeSettings_Value);

			m_minOverlapX = new IntegerPropertyModel()
			{
				Id = "MinOverlapX",
				Name = "Min overlap X",
				Description = "Customize the min overlap used by the model in X direction.",
				IsAdvanced = true,
				IsVisible = visible,
				IsActive = Operation.CustomizeSettings,
				Minimum = 0,
				Maximum = overlapXMaxValue - 1,
				Value = Operation.MinOverlapX
			};
			m_minOverlapX.PropertyChanged += Update (
				nameof (m_minOverlapX.Value),
				Update_MinOverlapX_Value);

			m_minOverlapY = new IntegerPropertyModel()
			{
				Id = "MinOverlapY",
				Name = "Min overlap Y",
				Description = "Customize the min overlap used by the model in Y direction.",
				IsAdvanced = true,
				IsVisible = visible,
				IsActive = Operation.CustomizeSettings,
				Minimum = 0,
				Maximum = overlapYMaxValue - 1,
				Value = Operation.MinOverlapY
			};
			m_minOverlapY.PropertyChanged += Update (
				nameof (m_minOverlapY.Value),
				Update_MinOverlapY_Value);

			// Shown only for 3D models. A null MinOverlapZ is shown as 0.
			m_minOverlapZ = new IntegerPropertyModel()
			{
				Id = "MinOverlapZ",
				Name = "Min overlap Z",
				Description = "Customize the min overlap used by the model in Z direction." +
							  " ",
				IsAdvanced = true,
				IsVisible = visible && is3D,
				IsActive = Operation.CustomizeSettings,
				Minimum = 0,
				Maximum = overlapZMaxValue - 1,
				Value = Operation.MinOverlapZ ?? 0
			};
			m_minOverlapZ.PropertyChanged += Update (
				nameof (m_minOverlapZ.Value),
				Update_MinOverlapZ_Value);

			m_inputRange = new DoubleRangePropertyModel ()
			{
				Id = "MaxValue",
				Name = "Input range",
				Description = "Customize the intensity range used by the model for reconstruction. The default is 0 to 1.",
				IsAdvanced = true,
				IsVisible = visible,
				IsActive = Operation.CustomizeSettings,
				LowerValue = Operation.MinValue,
				UpperValue = Operation.MaxValue
			};
			m_inputRange.PropertyChanged += Update (Update_InputThreshold_Value);

			m_labelingSeparator = new SeparatorModel
			{
				Id = "m_labelingSeparator",
				Name = "Labeling",
				IsVisible = visible
			};
			m_labelingMethod = new OptionsPropertyModel<SemanticThresholdMethod>
			{
				Id = "LabelingMethod",
				Name = "Method",
				Description =
					"Select a labeling method to assign each voxel to a class." +
					"\r\nAuto checks the model output and decides on the best labeling strategy." +
					"\r\nBest class assigns a voxel to the class with the highest probability, every voxel belong to a class." +
					"\r\nBest class above threshold assigns a voxel to the class with the highest probability, only voxels with a value higher than the threshold belong to a class. " +
					"\r\n",
				AvailableTypedOptions = SemanticThresholdMethods,
				SelectedTypedOption = SemanticThresholdMethods.FindMatchingOrFirst(Operation.LabelingMethod),
				IsVisible = visible
			};
			m_labelingMethod.PropertyChanged += Update (
				nameof(m_labelingMethod.SelectedTypedOption),
				Update_Labeling_Method);
			m_labelingThreshold = new DoublePropertyModel
			{
				Id = "LabelingThreshold",
				Name = "Threshold",
				Description = "Set a threshold value for labeling each voxel to a class.",
				Value = Operation.LabelingThreshold,
				IsVisible = visible && Operation.LabelingMethod == SemanticThresholdMethod.BestClassAboveThreshold
			};
			m_labelingThreshold.PropertyChanged += Update (
				nameof (m_labelingThreshold.Value),
				Update_Labeling_Threshold);
		}

		/// <summary>
		/// These controls are visible only for the store-based source. A missing ModelId selects
		/// the entry whose value is Guid.Empty.
		/// </summary>
		private void InitializeContainerSegmentationProperties ()
		{
			bool segmentationControlsVisible = Operation.ModelType != DLModelTypes.ONNXSemantic;

			var modelOptions = GetModelOptions ();

			Guid modelId = !Operation.ModelId.HasValue ? 
				Guid.Empty : 
				Operation.ModelId.Value;

			m_modelId = new OptionsPropertyModel<Guid>()
			{
				Id = "ModelId",
				Name = "Model",
				Description =
					"Choose between the locally available AI segmentation models." +
					"\r\nOpen 'calnera Cloud AI Model Store' to connect to your calnera Cloud account and download models for inference.",
				AvailableTypedOptions = modelOptions,
				SelectedTypedOption = modelOptions.FindMatchingOrFirst(modelId),
				IsVisible = segmentationControlsVisible
			};

			// Declared before assignment so the refresh lambda can capture the variable and
			// disable and re-enable the very tool the factory returns.
			ActionBasedToolModel refreshTool = null;
			refreshTool = ActionBasedToolModelFactory.CreateRefreshTool(
				() => RefreshModelList(refreshTool),
				"Refresh the list of locally available models");
			m_modelId.Tools = [
				refreshTool,
				new ActionBasedToolModel(OpenDockerManager, "Open calnera Cloud AI Model Store...", "/AnalysisUICS;component/Resources/calnera_cloud_16.png", true, false, false)
			];

			m_modelId.PropertyChanged += Update(
				nameof(m_modelId.SelectedTypedOption),
				(e) =>
				{
					var selectedOp = m_modelId.SelectedTypedOption;
					// Reloads when nothing is selected, when the selection differs from the
					// operation's ModelId, or when no metadata has been loaded yet. Re-selecting
					// the already loaded model therefore does nothing.
					if (selectedOp == null || selectedOp.Value != Operation.ModelId || Operation.AIModelMetadata == null)
					{
						_ = AsyncLoadAIModel();
					}
				});

			m_storeConfidenceFeature = new BooleanPropertyModel()
			{
				Id = "StoreConfidenceFeature",
				Name = "Store 'Mean Confidence' feature",
				Description = "Select this option to store mean confidence value (weighted by the voxel count) as a custom feature.",
				IsVisible = segmentationControlsVisible,
				Value = Operation.StoreConfidenceFeature
			};

			m_storeConfidenceFeature.PropertyChanged += Update(nameof(m_storeConfidenceFeature.Value), (e) =>
			{
				Operation.StoreConfidenceFeature = m_storeConfidenceFeature.Value;
			});
		}

		#endregion

		/// <summary>
		/// Does nothing while BlockRunningOperation is set. Otherwise it recomputes channel bounds
		/// and pushes operation state into every property model.
		/// </summary>
		protected override void OperationChanged(string propertyName)
		{
			if (Operation.BlockRunningOperation != null)
			{
				return;
			}

			bool
				isChannelPropertiesVisible = false;
			int
				minChannels = 1,
				maxChannels = Int32.MaxValue;

			if (Operation.ModelType == DLModelTypes.ONNXSemantic &&
				!string.IsNullOrEmpty(Operation.ModelFilePath))
			{
				isChannelPropertiesVisible = true;

				ModelMetaData metaData = Operation.ONNXModelMetadata;
				if (metaData != null && 
					!metaData.ResultStatus.IsError)
				{
					minChannels = metaData.InputShape.C;
					maxChannels = metaData.InputShape.C;
				}
			}
			else if (Operation.ModelType != DLModelTypes.ONNXSemantic)
			{
				isChannelPropertiesVisible = true;
				// Unlike InitializeProperties, a missing ChannelStructure falls back to the
				// current channel count here. For example, a structure of length 3 requires
				// exactly 3 channels, and no structure with 2 selected requires 2.
				minChannels = Operation.AIModelMetadata?.ChannelStructure?.Length ?? Operation.Channels.Length;
				maxChannels = Operation.AIModelMetadata?.ChannelStructure?.Length ?? Operation.Channels.Length;
			}

			if (m_modelType != null)
			{
				m_modelType.SelectedTypedOption =
					DLSegTypes.FindMatchingOrFirst(Operation.ModelType);
			}
			if (m_channels != null)
			{
				m_channels.MinimumNumberOfOptions = minChannels;
				m_channels.MaximumNumberOfOptions = maxChannels;
				m_channels.IsVisible = isChannelPropertiesVisible;
			}
			if (m_channelsAdapter != null)
			{
				m_channelsAdapter.SelectedInputs = Operation.Channels;
			}

			UpdateONNXProperties ();
			UpdateContainerSegmentationProperties ();
		}

		/// <summary>
		/// Repeats InitializeONNXProperties' visibility and overlap-limit rules on the existing
		/// models. Each model is null-checked, so models not yet created are skipped.
		/// </summary>
		private void UpdateONNXProperties ()
		{
			bool
				visible = false;
			int
				overlapXMaxValue = Int32.MaxValue,
				overlapYMaxValue = Int32.MaxValue,
				overlapZMaxValue = Int32.MaxValue;

			bool is3D = false;

			if (Operation.ModelType == DLModelTypes.ONNXSemantic &&
				(!string.IsNullOrEmpty (Operation.ModelFilePath)))
			{
				visible = true;
				var metaData = Operation.ONNXModelMetadata;
				if (metaData != null &&
					!metaData.ResultStatus.IsError)
				{
					overlapXMaxValue = (int)((metaData.InputShape.X) * 0.5);
					overlapYMaxValue = (int)((metaData.InputShape.Y) * 0.5);
					overlapZMaxValue = (int)((metaData.InputShape.Z) * 0.5);
					is3D = metaData.Is3D;
				}
			}

			if (m_modelFilePath != null)
			{
				m_modelFilePath.ValueAsString = Operation.ModelFilePath;
				m_modelFilePath.IsVisible = Operation.ModelType == DLModelTypes.ONNXSemantic;
			}
			if (m_normalization != null)
			{
				m_normalization.SelectedTypedOption =
					NormalizationItems.FindMatchingOrFirst(Operation.Normalization);
				m_normalization.IsVisible = visible;
			}
			if (m_normalizationRange != null)
			{
				m_normalizationRange.IsVisible =
					visible && Operation.Normalization == DLNormalizationMode.Manual;
				m_normalizationRange.LowerValue = Operation.MinNormalization;
				m_normalizationRange.UpperValue = Operation.MaxNormalization;
			}

			if (m_modelInfoSeparator != null)
			{
				m_modelInfoSeparator.IsVisible = visible;
			}

			if (m_customizeSettings != null)
			{
				m_customizeSettings.IsVisible = visible;
				m_customizeSettings.Value = Operation.CustomizeSettings;
			}

			if (m_minOverlapX != null)
			{
				m_minOverlapX.IsVisible = visible;
				m_minOverlapX.IsActive = Operation.CustomizeSettings;
				// Maximum is set before Value, so the value is applied against the new limit
				// derived from the current model.
				m_minOverlapX.Maximum = overlapXMaxValue - 1;
				m_minOverlapX.Value = Operation.MinOverlapX;
			}
			if (m_minOverlapY != null)
			{
				m_minOverlapY.IsVisible = visible;
				m_minOverlapY.IsActive = Operation.CustomizeSettings;
				m_minOverlapY.Maximum = overlapYMaxValue - 1;
				m_minOverlapY.Value = Operation.MinOverlapY;
			}
			if (m_minOverlapZ != null)
			{
				m_minOverlapZ.IsVisible = visible && is3D;
				m_minOverlapZ.IsActive = Operation.CustomizeSettings;
				m_minOverlapZ.Maximum = overlapZMaxValue - 1;
				m_minOverlapZ.Value = Operation.MinOverlapZ ?? 0;
			}
			if (m_inputRange != null)
			{
				m_inputRange.IsVisible = visible;
				m_inputRange.IsActive = Operation.CustomizeSettings;
				m_inputRange.LowerValue = Operation.MinValue;
				m_inputRange.UpperValue = Operation.MaxValue;
			}

			if (m_labelingSeparator != null)
			{
				m_labelingSeparator.IsVisible = visible;
			}
			if (m_labelingMethod != null)
			{
				m_labelingMethod.IsVisible = visible;
				m_labelingMethod.SelectedTypedOption =
					SemanticThresholdMethods.FindMatchingOrFirst(Operation.LabelingMethod);
			}
			if (m_labelingThreshold != null)
			{
				m_labelingThreshold.IsVisible =
					visible && Operation.LabelingMethod == SemanticThresholdMethod.BestClassAboveThreshold;
				m_labelingThreshold.Value = Operation.LabelingThreshold;
			}
		}

		/// <summary>
		/// Rebuilds the option list on every call, so it reflects models added to local storage
		/// since the last sync.
		/// </summary>
		private void UpdateContainerSegmentationProperties ()
		{
			bool segmentationControlsVisible = Operation.ModelType != DLModelTypes.ONNXSemantic;

			var modelOptions = GetModelOptions ();

			if (m_modelId != null)
			{
				m_modelId.AvailableTypedOptions = modelOptions;
				m_modelId.SelectedTypedOption = modelOptions.FindMatchingOrFirst(Operation.ModelId ?? Guid.Empty);
				m_modelId.IsVisible = segmentationControlsVisible;
			}

			if(m_storeConfidenceFeature != null)
			{
				m_storeConfidenceFeature.IsVisible = segmentationControlsVisible;
				m_storeConfidenceFeature.Value = Operation.StoreConfidenceFeature;
            }
		}

		/// <summary>
		/// The list always starts with None. Local model versions follow, named as parent model
		/// name, underscore, version name, for example "Nuclei_v2". If the operation's saved model
		/// is missing from the list, it is appended under its stored name, so a saved selection
		/// stays listed even when the store is unavailable.
		/// </summary>
		private OptionItem<Guid>[] GetModelOptions()
		{
			var models = new List<OptionItem<Guid>>()
			{
				new OptionItem<Guid>()
				{
					Name = "None",
					Value = Guid.Empty
				},
			};

			if (AiModelSupportProvider.AiModelSupport?.IsInitialized ?? false)
			{
				AiModelVersion[] localModelVersions = null;
				try
				{
					// Blocks on the async query. If the query throws, localModelVersions stays
					// null and only None plus the saved model remain.
					localModelVersions = Task.Run(async () => await AiModelSupportProvider.AiModelSupport.
						GetLocallyAvailableModelVersionsAsync()).Result.ToArray();
				}
				catch(Exception)
				{
				}

				if (localModelVersions != null)
				{
					for (int i = 0; i < localModelVersions.Length; i++)
					{
						models.Add(new OptionItem<Guid>()
						{
							Name = $"{localModelVersions[i].ParentModel.Name}_{localModelVersions[i].Name}",
							Value = localModelVersions[i].Id
						});
					}
				}
			}

			if (Operation.ModelId != null && !String.IsNullOrEmpty(Operation.ModelName) && !models.Any(op => op.Value == Operation.ModelId.Value))
			{
				models.Add(new OptionItem<Guid>()
				{
					Name = Operation.ModelName,
					Value = Operation.ModelId.Value
				});
			}

			return models.ToArray();
		}

		/// <summary>
		/// Starts from the display name of the current selection. Metadata is loaded, and the name
		/// replaced, only when the store is initialized and a local version exists for a non-empty
		/// id. In every other case the metadata is null.
		/// </summary>
		private (AIModelMetadata, string) LoadAIModelMetadata(Guid? modelId)
		{
			string modelName = m_modelId?.SelectedOption.Name;

			AIModelMetadata metadata = null;

			var aiModelSupport = AiModelSupportProvider.AiModelSupport;
			if (aiModelSupport != null && aiModelSupport.IsInitialized)
			{
				if (modelId.HasValue)
				{
					AiModelVersion modelVersion = aiModelSupport.GetLocalModelVersion(modelId.Value);
					if (modelId != null && modelId.Value != Guid.Empty && modelVersion != null)
					{
						metadata = AIModelMetadata.Load(aiModelSupport, modelVersion);
						modelName = AIModelMetadata.GetModelName (modelVersion);
					}
				}
			}

			return (metadata, modelName);
		}
		/// <summary>
		/// Disables the source and model selectors, loads the metadata on a worker thread, and
		/// stores it through SetAIModel on the UI thread. If the loaded metadata has a
		/// ChannelStructure, the input port is reconnected for that many channels, with at least
		/// one.
		/// </summary>
		private async Task AsyncLoadAIModel ()
		{
			Guid? modelId = m_modelId?.SelectedTypedOption.Value;

			if (m_modelType != null)
			{
				m_modelType.IsEnabled = false;
			}
			if (m_modelId != null)
			{
				m_modelId.IsEnabled = false; // disable model selection during update
			}
			Operation.BeginLoadingModel();

			try
			{
				(var metadata, string modelName) = await Task.Run(() =>
				{
					return LoadAIModelMetadata(modelId);
				});

				await calnera.BrowserUI.RunAsync(() =>
				{
					Operation.SetAIModel(modelId, modelName, metadata, true);
					int channelCount = 0;
					AIModelMetadata landedMetadata = Operation.AIModelMetadata;
					if (landedMetadata?.ChannelStructure != null)
					{
						channelCount = landedMetadata.ChannelStructure.Length;
						SettingsControlGeneralInitializations
							.ConnectInputPort(Operation.InputPorts[0], Math.Max(1, channelCount));
					}
				});
			}
			finally
			{
				// Runs even when the load throws, so the selectors are re-enabled and the loading
				// state is closed.
				Operation.EndLoadingModel();
				if (m_modelType != null)
				{
					m_modelType.IsEnabled = true;
				}
				if (m_modelId != null)
				{
					m_modelId.IsEnabled = true;
				}
			}
		}

		/// <summary>
		/// GetModelOptions blocks on the store query, so it runs on the thread pool. The new
		/// options are applied on the UI thread and re-select the operation's model. Errors are
		/// swallowed, and the finally block re-enables the tool either way.
		/// </summary>
		private void RefreshModelList(ActionBasedToolModel tool= null)
		{
			if (tool != null)
				tool.IsEnabled = false;

			_ = Task.Run(async () =>
			{
				try
				{
					var options = GetModelOptions();

					await calnera.BrowserUI.RunAsync(() =>
					{
						if (m_modelId != null)
						{
							m_modelId.AvailableTypedOptions = options;
							m_modelId.SelectedTypedOption = 
								options.FindMatchingOrFirst(Operation.ModelId ?? Guid.Empty);
						}
					});
				}
				catch
				{

				}
				finally
				{
					if (tool != null)
						await calnera.BrowserUI.RunAsync(() =>
						{
							tool.IsEnabled = true;
						});
				}
			});
		}

		/// <summary>
		/// Does nothing when the viewer has no document. Otherwise it runs the named UI action with
		/// the viewer context.
		/// </summary>
		private void OpenDockerManager ()
		{
            if (m_preview.ViewerContext.Context?.getDocument() == null)
				return;

            calnera.BrowserUI.ActionManager.runAction("analysisui.OpenDockerManager", m_preview.ViewerContext.Context);
        }
    }
}
