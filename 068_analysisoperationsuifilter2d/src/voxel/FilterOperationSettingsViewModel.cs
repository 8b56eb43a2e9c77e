/*
 * Presents a filter operation's settings as a list of property models: a fixed channel selector
 * and filter-method picker, followed by controls built from the properties that the current filter
 * adapter reports. Each control's PropertyChanged handler writes edits back into the operation or
 * into the adapter property it was built from. Picking another method swaps the adapter and
 * rebuilds the list. In the other direction, OperationChanged copies operation values into the
 * existing controls, or rebuilds them when the filter name no longer matches. The item list is
 * mirrored into a ToolsAdapter, so old tools are removed before each rebuild and new ones added
 * after it.
 */
using analysisoperations.filter2d;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;
using calnera.browser;
using calnera.itkbridge.ui;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Vision.Wpf.Controls;
using static calnera.analysis.ui.SettingsControlGeneralInitializations;

namespace analysis.operations.ui.filter2d.voxel
{
	class FilterOperationSettingsViewModel : GenericViewModelBase<FilterOperation>
	{
		/// <summary>
		/// Shared options for threshold calculator properties, pairing a resource display name with
		/// each enum value; OperationChanged also uses it to map values back to options.
		/// </summary>
		private static readonly OptionItem<calnera.itkbridge.core.ThresholdCalculator>[] ThresholdCalculatorOptions = new[]
		{
			new OptionItem<calnera.itkbridge.core.ThresholdCalculator>
			{
				Name = Resources.ResourceStrings.Filter_ThresholdCalculatorOptions_Huang,
				Value = calnera.itkbridge.core.ThresholdCalculator.Huang
			},
			new OptionItem<calnera.itkbridge.core.ThresholdCalculator>
			{
				Name = Resources.ResourceStrings.Filter_ThresholdCalculatorOptions_Li,
				Value = calnera.itkbridge.core.ThresholdCalculator.Li
			},
			new OptionItem<calnera.itkbridge.core.ThresholdCalculator>
			{
				Name = Resources.ResourceStrings.Filter_ThresholdCalculatorOptions_Otsu,
				Value = calnera.itkbridge.core.ThresholdCalculator.Otsu
			},
			new OptionItem<calnera.itkbridge.core.ThresholdCalculator>
			{
				Name = Resources.ResourceStrings.Filter_ThresholdCalculatorOptions_Triangle,
				Value = calnera.itkbridge.core.ThresholdCalculator.Triangle
			},
			new OptionItem<calnera.itkbridge.core.ThresholdCalculator>
			{
				Name = Resources.ResourceStrings.Filter_ThresholdCalculatorOptions_Yen,
				Value = calnera.itkbridge.core.ThresholdCalculator.Yen
			}
		};

		/// <summary>
		/// Shared options for morphology properties; the Erosion and Dilation display names map to
		/// the Erode and Dilate values.
		/// </summary>
		private static readonly OptionItem<calnera.itkbridge.core.MorphologyType>[] MorphologyTypeOptions = new[]
		{
			new OptionItem<calnera.itkbridge.core.MorphologyType>
			{
				Name = Resources.ResourceStrings.Filter_MorphologyTypeOptions_Erosion,
				Value = calnera.itkbridge.core.MorphologyType.Erode
			},
			new OptionItem<calnera.itkbridge.core.MorphologyType>
			{
				Name = Resources.ResourceStrings.Filter_MorphologyTypeOptions_Dilation,
				Value = calnera.itkbridge.core.MorphologyType.Dilate
			},
			new OptionItem<calnera.itkbridge.core.MorphologyType>
			{
				Name = Resources.ResourceStrings.Filter_MorphologyTypeOptions_Opening,
				Value = calnera.itkbridge.core.MorphologyType.Opening
			},
			new OptionItem<calnera.itkbridge.core.MorphologyType>
			{
				Name = Resources.ResourceStrings.Filter_MorphologyTypeOptions_Closing,
				Value = calnera.itkbridge.core.MorphologyType.Closing
			}
		};

		/// <summary>
		/// Built once in the constructor from the operation's compatible adapters, with each
		/// adapter name serving as both display name and value, so a filter is identified by its
		/// adapter name.
		/// </summary>
		private OptionItem<string>[] MethodOptions;
		private MultipleOptionsPropertyModel<calnera.analysis.core.InputIdentifier> channels;
		private OptionsPropertyModel<string> filterMethod;

		private InputAdapter channelsAdapter;
		private ToolsAdapter toolsAdapter;
		/// <summary>
		/// Exposes the adapter that holds the tools of whatever controls are currently in Items.
		/// </summary>
		public override IToolsViewModel ToolModel { get => toolsAdapter; }

		public FilterOperationSettingsViewModel(Experiment experiment, FilterOperation operation) : base(experiment, operation)
		{
			toolsAdapter = new ToolsAdapter();
			// MethodOptions must exist before the fixed properties are built, and those must exist
			// before InitializeProperties puts them at the top of Items.
			MethodOptions = GetFilters();
			InitializeFixedProperties();
			InitializeProperties();
		}

		protected override void DisposeManaged()
		{
			base.DisposeManaged();
			// Disposes the two adapters this view model created, after the base cleanup.
			channelsAdapter?.Dispose();
			toolsAdapter?.Dispose();
		}

		public override void InitializeOperation()
		{
			ConnectInputPort((Operation as calnera.analysis.core.Operation).GetPrimaryInputPort(), 1, 0);
		}

		private void InitializeFixedProperties()
		{
			channels = new MultipleOptionsPropertyModel<calnera.analysis.core.InputIdentifier>
			{
				Id = "Channels",
				Name = Resources.ResourceStrings.Filter_Channel_Name,
				OptionType = "Channel",
				Description = Resources.ResourceStrings.Filter_Channel_Description
			};

			// Links the operation's primary input port to the channel model and starts from the
			// channels the operation already has.
			channelsAdapter = new InputAdapter((Operation as calnera.analysis.core.Operation).GetPrimaryInputPort(), channels) { SelectedInputs = Operation.Channels };

			// Copies the adapter's resolved selection into the operation whenever the chosen
			// channels change.
			channels.PropertyChanged += Update(nameof(channels.SelectedTypedOptions), e =>
			{
				Operation.Channels = channelsAdapter.SelectedInputs;
			});

			filterMethod = new OptionsPropertyModel<string>()
			{
				Id = "Filter",
				Name = Resources.ResourceStrings.Filter_Method_Name,
				Description = Resources.ResourceStrings.Filter_Method_Description,

				AvailableTypedOptions = MethodOptions,
				SelectedTypedOption = MethodOptions.FindMatchingOrFirst(Operation.Filter)
			};

			filterMethod.PropertyChanged += Update(nameof(filterMethod.SelectedTypedOption), e =>
			{
				// Finds the adapter whose Name equals the selected option, which works because the
				// options were built from those same names.
				Operation.FilterAdapter = Operation.CompatibleAdapters.FirstOrDefault(x => x.Name == filterMethod.SelectedTypedOption.Value);
				// The old controls belong to the previous adapter, so they are rebuilt from the
				// new adapter's properties before other listeners are notified.
				InitializeProperties();
				Operation.NotifyPropertiesChanged();
			});
		}

		private void InitializeProperties()
		{
			// Items is still null on the first call from the constructor, and on later calls the
			// outgoing controls' tools must leave the tools adapter before Items is replaced.
			if (Items != null)
			{
				toolsAdapter.RemoveTools(Items);
			}

			// The two fixed controls always come first, and the filter-specific ones follow in the
			// order the adapter lists its properties.
			List<PropertyModelBase> models = new()
			{
				channels,
				filterMethod,
			};
			// The iterator runs lazily, so this AddRange is what actually creates the dynamic
			// controls and attaches their handlers.
			models.AddRange(GenerateDynamicUI());

			Items = [.. models];
			toolsAdapter.AddTools(Items);
		}

		private IEnumerable<PropertyModelBase> GenerateDynamicUI()
		{
			// Each control is bound to the property object returned here, and its handler writes
			// edits into that object; property types not matched below produce no control.
			var properties = Operation.FilterAdapter.CreateProperties();
			foreach (var property in properties)
			{
				var intProperty = property as calnera.browser.IntegerProperty;
				if (intProperty is not null)
				{
					var intPropertyModel = new IntegerPropertyModel
					{
						Id = Operation.Filter + intProperty.Id.ToString(),

						Name = intProperty.Name,
						Description = string.IsNullOrEmpty(intProperty.Description)
						? string.Format(Resources.ResourceStrings.Filter_Property_Description, intProperty.Name)
						: intProperty.Description,
						Minimum = intProperty.Minimum,
						Maximum = intProperty.Maximum,

						Value = Convert.ToInt32(property.Value, CultureInfo.InvariantCulture),
					};
					intPropertyModel.PropertyChanged += Update(nameof(intPropertyModel.Value), e =>
					{
						// Stores the value as an invariant-culture string, so 5 becomes "5"
						// whatever the UI culture is.
						intProperty.Value = Convert.ToString(intPropertyModel.Value, CultureInfo.InvariantCulture);
					});

					yield return intPropertyModel;
					continue;
				}

				if (property is calnera.browser.FloatProperty or calnera.browser.DoubleProperty)
				{

					// Float properties get no bounds, while double properties carry their own
					// Minimum and Maximum into the model.
					double? minimum = property is calnera.browser.FloatProperty float_property ? null : ((calnera.browser.DoubleProperty)property).Minimum;
					double? maximum = property is calnera.browser.FloatProperty f_property ? null : ((calnera.browser.DoubleProperty)property).Maximum;

					var doubleProperty = new DoublePropertyModel
					{
						Id = Operation.Filter + property.Id.ToString(),

						Name = property.Name,
						Description = string.IsNullOrEmpty(property.Description)
						? string.Format(Resources.ResourceStrings.Filter_Property_Description, property.Name)
						: property.Description,
						Minimum = minimum,
						Maximum = maximum,

						Value = Convert.ToDouble(property.Value, CultureInfo.InvariantCulture),
					};

					doubleProperty.PropertyChanged += Update(nameof(doubleProperty.Value), e =>
					{
						// Invariant culture keeps the decimal point fixed, so 0.5 is stored as
						// "0.5" even where the UI culture uses a comma.
						property.Value = Convert.ToString(doubleProperty.Value, CultureInfo.InvariantCulture);
					});

					yield return doubleProperty;
					continue;
				}

				var boolProperty = property as calnera.browser.BoolProperty;
				if (boolProperty is not null)
				{
					var boolPropertyModel = new BooleanPropertyModel
					{
						Id = Operation.Filter + boolProperty.Id.ToString(),

						Name = boolProperty.Name,
						Description = string.IsNullOrEmpty(boolProperty.Description)
						? string.Format(Resources.ResourceStrings.Filter_Property_Description, boolProperty.Name)
						: boolProperty.Description,

						Value = Convert.ToBoolean(boolProperty.Value, CultureInfo.InvariantCulture),
					};
					boolPropertyModel.PropertyChanged += Update(nameof(boolPropertyModel.Value), e =>
					{
						// Converts the bool to its invariant string form, so true is stored as
						// "True".
						boolProperty.Value = Convert.ToString(boolPropertyModel.Value, CultureInfo.InvariantCulture);
					});

					yield return boolPropertyModel;
					continue;
				}

				var thresholdCalculatorProperty = property as calnera.itkbridge.ThresholdCalculatorProperty;
				if (thresholdCalculatorProperty is not null)
				{
					var thresholdFilter = new OptionsPropertyModel<calnera.itkbridge.core.ThresholdCalculator>
					{
						Id = Operation.Filter + thresholdCalculatorProperty.Id.ToString(),

						Name = thresholdCalculatorProperty.Name,
						Description = string.IsNullOrEmpty(thresholdCalculatorProperty.Description)
						? string.Format(Resources.ResourceStrings.Filter_Property_Description, thresholdCalculatorProperty.Name)
						: thresholdCalculatorProperty.Description,

						AvailableTypedOptions = ThresholdCalculatorOptions,
						SelectedTypedOption = ThresholdCalculatorOptions.FindMatchingOrFirst(thresholdCalculatorProperty.ThresholdCalculatorValue),
					};

					thresholdFilter.PropertyChanged += Update(nameof(thresholdFilter.SelectedTypedOption), e =>
					{
						// Writes the chosen enum value into the adapter property itself, not into
						// a string form.
						thresholdCalculatorProperty.ThresholdCalculatorValue = thresholdFilter.SelectedTypedOption.Value;
					});

					yield return thresholdFilter;
					continue;
				}

				var morphologyTypeProperty = property as calnera.itkbridge.MorphologyTypeProperty;
				if (morphologyTypeProperty is not null)
				{
					var morphologyType = new OptionsPropertyModel<calnera.itkbridge.core.MorphologyType>
					{
						Id = Operation.Filter + morphologyTypeProperty.Id.ToString(),

						Name = morphologyTypeProperty.Name,
						Description = string.IsNullOrEmpty(morphologyTypeProperty.Description)
						? string.Format(Resources.ResourceStrings.Filter_Property_Description, morphologyTypeProperty.Name)
						: morphologyTypeProperty.Description,

						AvailableTypedOptions = MorphologyTypeOptions,
						SelectedTypedOption = MorphologyTypeOptions.FindMatchingOrFirst(morphologyTypeProperty.MorphologyTypeValue),
					};

					morphologyType.PropertyChanged += Update(nameof(morphologyType.SelectedTypedOption), e =>
					{
						morphologyTypeProperty.MorphologyTypeValue = morphologyType.SelectedTypedOption.Value;
					});

					yield return morphologyType;
					continue;
				}

				var kernelProperty = property as calnera.itkbridge.ConvolutionKernelProperty;
				if (kernelProperty is not null)
				{
					// Declared first, as null, so that the dialog lambda inside the initializer
					// can refer to the model being built.
					StringPropertyModel kernelPropertyModel = null;
					kernelPropertyModel = new StringPropertyModel
					{
						Id = Operation.Filter + kernelProperty.Id.ToString(),

						Name = kernelProperty.Name,
						Description = string.IsNullOrEmpty(kernelProperty.Description)
						? string.Format(Resources.ResourceStrings.Filter_Property_Description, kernelProperty.Name)
						: kernelProperty.Description,

						ValueAsString = Convert.ToString(kernelProperty.Value, CultureInfo.InvariantCulture),
						IsReadOnly = true,
						Tools = new[]
						{
							ActionBasedToolModelFactory.CreateOpenDialogTool(() =>
							{
								// The editor starts with the property's current kernel and is
								// disposed when the lambda returns.
								using var editor = new ConvolutionKernelEditor();
								editor.Kernel = kernelProperty.ConvolutionKernelValue;

								// Only an OK result stores the edited kernel and refreshes the
								// shown text; cancelling leaves both unchanged.
								if (editor.ShowDialog() == DialogResult.OK)
								{
									kernelProperty.ConvolutionKernelValue = editor.Kernel;
									kernelPropertyModel.ValueAsString = Convert.ToString(kernelProperty.Value, CultureInfo.InvariantCulture);
								}
							}, Resources.ResourceStrings.Filter_Kernel_Description, true)
						}
					};
					yield return kernelPropertyModel;
					continue;
				}
			}
		}

		protected override void OperationChanged(string propertyName)
		{
			// If the operation now names a different filter, the current controls are stale, so
			// the method option is reselected and everything is rebuilt instead of updating
			// values.
			if (!filterMethod.SelectedTypedOption.Value.Equals(Operation.Filter))
			{
				filterMethod.SelectedTypedOption = MethodOptions.FindMatchingOrFirst(Operation.Filter);
				InitializeProperties();
				return;
			}

			// Pushes the operation's channels back into the adapter so the channel control shows
			// them.
			channelsAdapter.SelectedInputs = Operation.Channels;

			var properties = Operation.FilterAdapter.CreateProperties();
			foreach (var operationProperty in properties)
			{
				// Finds the control by the same filter name plus property Id string; a property
				// with no matching control yields null, no branch applies and it is skipped.
				var propElement = Items.OfType<PropertyModelBase>().FirstOrDefault(item => item.Id == Operation.Filter + operationProperty.Id.ToString());

				if (propElement is IntegerPropertyModel intPropertyModel)
				{
					intPropertyModel.Value = Convert.ToInt32(operationProperty.Value, CultureInfo.InvariantCulture);
				}
				else if (propElement is DoublePropertyModel doublePropertyModel)
				{
					doublePropertyModel.Value = Convert.ToDouble(operationProperty.Value, CultureInfo.InvariantCulture);
				}
				else if (propElement is BooleanPropertyModel boolPropertyModel)
				{
					boolPropertyModel.Value = Convert.ToBoolean(operationProperty.Value, CultureInfo.InvariantCulture);
				}
				else if (propElement is OptionsPropertyModel<calnera.itkbridge.core.ThresholdCalculator> thresholdFilter)
				{
					// Here the property's Value is cast straight to the enum, unlike the string
					// conversions used for the numeric and boolean branches.
					thresholdFilter.SelectedTypedOption = ThresholdCalculatorOptions.FindMatchingOrFirst((calnera.itkbridge.core.ThresholdCalculator)operationProperty.Value);
				}
				else if (propElement is OptionsPropertyModel<calnera.itkbridge.core.MorphologyType> morphologyType)
				{
					morphologyType.SelectedTypedOption = MorphologyTypeOptions.FindMatchingOrFirst((calnera.itkbridge.core.MorphologyType)operationProperty.Value);
				}
				else if (propElement is StringPropertyModel stringPropertyModel)
				{
					// The string branch refreshes the text of the read-only kernel control.
					stringPropertyModel.ValueAsString = Convert.ToString(operationProperty.Value, CultureInfo.InvariantCulture);
				}
			}
		}

		private OptionItem<string>[] GetFilters()
		{
			// Produces one option per compatible adapter, in the order the operation lists them.
			return Operation.CompatibleAdapters.Select(f => new OptionItem<string>() { Name = f.Name, Value = f.Name }).ToArray();
		}
	}
}
