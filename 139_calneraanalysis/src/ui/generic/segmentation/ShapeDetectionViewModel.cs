/*
 * Shows the settings of an ObjectnessMeasureOperation as property models and keeps the two in step
 * in both directions. The constructor creates a preview and a tools adapter, then
 * InitializeProperties builds each model from the operation's current values. Each model gets a
 * PropertyChanged handler, wrapped by Update, that writes the edited value back to the operation.
 * OperationChanged works the other way and copies every operation value onto the models. Masking
 * is stored on the operation as two flags, MaskInput and InvertMask, but is offered as one
 * three-way choice, with MaskingMode and the masking handler converting between them.
 */
using calnera.analysis.core;
using calnera.analysis.imageToImage.operations;
using calnera.analysis.preview;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using System.ComponentModel;

namespace calnera.analysis.ui.generic.segmentation
{
    internal class ShapeDetectionViewModel : GenericViewModelBase<ObjectnessMeasureOperation>
    {
        /// <summary>
        /// Choices for the object shape. Each label is paired with the enum value written to
        /// Operation.Structure.
        /// </summary>
        public static readonly OptionItem<ObjectnessMeasureType>[] StructureOptions =
        {
            new OptionItem<ObjectnessMeasureType>() { Name = "Spheres", Value = ObjectnessMeasureType.Spheres },
            new OptionItem<ObjectnessMeasureType>() { Name = "Filaments", Value = ObjectnessMeasureType.Filaments },
            new OptionItem<ObjectnessMeasureType>() { Name = "Sheets", Value = ObjectnessMeasureType.Sheets },
        };

        /// <summary>
        /// Bright maps to true, so selecting Bright sets Operation.BrightObjects to true.
        /// </summary>
        public static readonly OptionItem<bool>[] ObjectTypeOptions =
        {
            new OptionItem<bool>() { Name = "Bright", Value = true },
            new OptionItem<bool>() { Name = "Dark", Value = false },
        };

        /// <summary>
        /// Default object sizes in pixels. InitializeOperation multiplies them by the smallest
        /// pixel size to get physical sizes. These are static and writable, so a change affects
        /// every instance created afterwards.
        /// </summary>
        public static int DefaultMinimumKernelSize = 5;
        public static int DefaultMaximumKernelSize = 10;

        /// <summary>
        /// These strings act as both label and value. The masking handler switches on Name, so
        /// every Name must stay equal to one of these constants.
        /// </summary>
        private const string NoMask = "None";
        private const string ForegroundMask = "Object pixels";
        private const string BackgroundMask = "Background pixels";

        private static readonly OptionItem<string>[] MaskingOptions =
        {
            new OptionItem<string>()
                { Name = NoMask,             Value = NoMask             },
            new OptionItem<string>()
                { Name = ForegroundMask,     Value = ForegroundMask     },
            new OptionItem<string>()
                { Name = BackgroundMask,     Value = BackgroundMask     },
        };

        /// <summary>
        /// Created in the constructor and released in DisposeManaged, together with the adapters
        /// below.
        /// </summary>
        private Preview m_preview;
        private ToolsAdapter m_toolsAdapter;

        private InputAdapter m_channelsAdapter;

        private OptionsPropertyModel<ObjectnessMeasureType> m_structure;
        private OptionsPropertyModel<bool> m_brightObjects;
        private KernelRangePropertyModel m_objectSize;
        private KernelAdapter m_kernelAdapter;
        private IntensityDifferencePropertyModel m_sensitivity;
        private IntensityDifferenceAdapter m_sensitivityAdapter;
        private IntegerPropertyModel m_numIterations;
        private BooleanPropertyModel m_useLogarithmicSteps;
        private OptionsPropertyModel<string> m_maskingMode;
        private PercentagePropertyModel m_maskThreshold;
        private BooleanPropertyModel m_maintainColorRange;

        /// <summary>
        /// Picks a starting sensitivity that grows with the value range of the pixel type. For
        /// example, 16-bit data starts at 50 and float data at 0.05. Any other pixel type gets 1.
        /// </summary>
        public double DefaultThreshold(Extent extent)
        {
            switch (extent.PixelType)
            {
                case PixelType.UInt8: return 5;
                case PixelType.UInt16: return 50;
                case PixelType.UInt32: return 500;
                case PixelType.Float: return 0.05;
                default: return 1;
            }
        }

        /// <summary>
        /// Collapses the two operation flags into one masking option. InvertMask only matters when
        /// MaskInput is true, so MaskInput false always gives None.
        /// </summary>
        private string MaskingMode()
        {
            if (!Operation.MaskInput)
                return NoMask;
            if (Operation.InvertMask)
                return BackgroundMask;
            else
                return ForegroundMask;
        }

        #region GenericViewModelBase Overrides

        /// <summary>
        /// Both views expose objects that the constructor creates before any properties are built.
        /// </summary>
        public override IPreviewViewModel PreviewModel => m_preview;
        public override IToolsViewModel ToolModel => m_toolsAdapter;

        /// <summary>
        /// The preview must exist before InitializeProperties runs, because the sensitivity adapter
        /// reads m_preview.ViewerContext. The tools adapter must also exist before then, because
        /// AddTools is called at the end.
        /// </summary>
        public ShapeDetectionViewModel(Experiment experiment, ObjectnessMeasureOperation operation)
            : base(experiment, operation)
        {
            m_preview = new Preview(experiment, operation);
            m_toolsAdapter = new ToolsAdapter();
            InitializeProperties();
        }

        /// <summary>
        /// The base class is disposed first, then the objects this class created. The
        /// null-conditional calls cover a constructor that stopped before creating them all.
        /// </summary>
        protected override void DisposeManaged()
        {
            base.DisposeManaged();

            m_preview?.Dispose();
            m_toolsAdapter?.Dispose();
            m_channelsAdapter?.Dispose();
            m_kernelAdapter?.Dispose();
            m_sensitivityAdapter?.Dispose();
        }

        /// <summary>
        /// Connects the first input port and then, if the input extent is known, sets size and
        /// sensitivity defaults from it. When the extent is null, the operation keeps the values it
        /// already has.
        /// </summary>
        public override void InitializeOperation()
        {
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);

            Extent extent = Operation.GetPrimaryInputPort().Extent;
            if (extent != null)
            {
                // Uses the smallest pixel size, so sizes come out in the finest axis unit. For
                // example, pixel sizes of 0.5 and 2.0 give 0.5, which sets the minimum to 2.5 and
                // the maximum to 5.0.
                double pixelSize = extent.PixelSize.Minimum;
                Operation.MinObjectSize = DefaultMinimumKernelSize * pixelSize;
                Operation.MaxObjectSize = DefaultMaximumKernelSize * pixelSize;
                Operation.Sensitivity = DefaultThreshold(extent);
            }
        }

        private void InitializeProperties()
        {
            // The channel selection moves between this model and Operation.Channels through
            // m_channelsAdapter, which is built from the primary input port.
            MultipleOptionsPropertyModel<InputIdentifier> channels = new MultipleOptionsPropertyModel<InputIdentifier>()
            {
                Id = "Channels",
                Name = "Channels",
                OptionType = "Channel",
                Description = "Select channels to which this filter should be applied."
            };
            m_channelsAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), channels)
            {
                SelectedInputs = Operation.Channels
            };

            // The handler only responds to changes of SelectedTypedOptions. It then copies the
            // adapter's current selection to the operation.
            channels.PropertyChanged += Update("SelectedTypedOptions", e => Operation.Channels = m_channelsAdapter.SelectedInputs);


            // The initial selection is looked up from the operation's current Structure in
            // StructureOptions.
            m_structure = new OptionsPropertyModel<ObjectnessMeasureType>()
            {
                Id = "Structure",
                Name = "Object shape",
                Description = "Specifies the structure to enhance/detect.\nSheets are only supported for 3D datasets.",
                AvailableTypedOptions = StructureOptions,
                SelectedTypedOption = StructureOptions.FindMatchingOrFirst(Operation.Structure)
            };
            m_structure.PropertyChanged += Update("SelectedTypedOption", e => Operation.Structure = m_structure.SelectedTypedOption.Value);


            m_brightObjects = new OptionsPropertyModel<bool>()
            {
                Id = "BrightObjects",
                Name = "Object type",
                Description = "Specifies whether the filter should respond to dark or bright objects.",
                AvailableTypedOptions = ObjectTypeOptions,
                SelectedTypedOption = ObjectTypeOptions.FindMatchingOrFirst(Operation.BrightObjects)
            };
            m_brightObjects.PropertyChanged += Update("SelectedTypedOption", e => Operation.BrightObjects = m_brightObjects.SelectedTypedOption.Value);


            // The range is bounded by kernel sizes 1 to ObjectnessMeasureOperation.MaxKernelSize,
            // while the two bounds are held in micrometers taken from the operation.
            m_objectSize = new KernelRangePropertyModel()
            {
                Id = "MaxObjectSize",
                Name = "Object size",
                Description = "Specifies the minimum and maximum size of the structures (objects).\nThe minimum and maximum size is used to specify the minimum and maximum scale level for the multi scale approach.",
                AccessibleRangePercentage = 0.95,
                MinimumKernelSize = 1,
                MaximumKernelSize = ObjectnessMeasureOperation.MaxKernelSize,
                LowerKernelSizeInMicroMeters = Operation.MinObjectSize,
                UpperKernelSizeInMicroMeters = Operation.MaxObjectSize
            };
            // Attaches a kernel tool to this model. m_toolsAdapter receives it later through
            // Items.
            m_objectSize.Tools = new IToolModel[]
            {
                new KernelToolModel(m_objectSize)
            };

            // Switches on the property name, so only the lower and upper bounds are written back.
            // Any other property change on this model is ignored.
            m_objectSize.PropertyChanged += Update(e =>
            {
                switch (e.PropertyName)
                {
                    case nameof(KernelRangePropertyModel.LowerKernelSizeInMicroMeters):
                        Operation.MinObjectSize = m_objectSize.LowerKernelSizeInMicroMeters;
                        break;
                    case nameof(KernelRangePropertyModel.UpperKernelSizeInMicroMeters):
                        Operation.MaxObjectSize = m_objectSize.UpperKernelSizeInMicroMeters;
                        break;
                }
            });

            m_kernelAdapter = new KernelAdapter(Operation, Operation.GetPrimaryInputPort(), new KernelPropertyModelBase[] { m_objectSize });


            // Starts from the operation's sensitivity, which InitializeOperation may have set
            // through DefaultThreshold.
            m_sensitivity = new IntensityDifferencePropertyModel()
            {
                Id = "Sensitivity",
                Name = "Sensitivity",
                Description = "Controls the sensitivity with respect to intensity variations.\nSmaller values increase the sensitivity against intensity changes.",
                Value = Operation.Sensitivity
            };
            // The tool needs m_channelsAdapter, so the channels model must be built before this
            // point.
            m_sensitivity.Tools = new IToolModel[]
            {
                new IntensityDifferenceToolModel(Operation, m_sensitivity, m_channelsAdapter)
            };

            m_sensitivity.PropertyChanged += Update("Value", e => Operation.Sensitivity = m_sensitivity.Value);

            // Needs m_preview.ViewerContext, which is why the constructor creates the preview
            // before calling InitializeProperties.
            m_sensitivityAdapter = new IntensityDifferenceAdapter(m_preview.ViewerContext, m_sensitivity, m_channelsAdapter, PropertyViewLayoutContainer);


            // The user can only choose between 1 and 255 scale levels.
            m_numIterations = new IntegerPropertyModel()
            {
                Id = "NumIterations",
                Name = "Iterations",
                Description = "Specifies the number of scales which are computed to get the best filter response.",
                IsAdvanced = true,
                Minimum = 1,
                Maximum = 255,
                Value = Operation.NumIterations
            };

            // This handler has no property-name filter, so any change on the model copies Value to
            // the operation.
            m_numIterations.PropertyChanged += Update(e => Operation.NumIterations = m_numIterations.Value);


            m_useLogarithmicSteps = new BooleanPropertyModel()
            {
                Id = "UseLogarithmicSteps",
                Name = "Logarithmic",
                Description = "Specifies whether uniformly or exponentially distributed scale levels are computed.",
                IsAdvanced = true,
                Value = Operation.UseLogarithmicSteps
            };

            m_useLogarithmicSteps.PropertyChanged += Update(e => Operation.UseLogarithmicSteps = m_useLogarithmicSteps.Value);


            // The initial option comes from MaskingMode, so the operation flags decide which of
            // the three entries is selected.
            m_maskingMode = new OptionsPropertyModel<string>()
            {
                Id = "MaskInput",
                Name = "Mask input pixels",
                Description = "With this option the filter can mask the original intensities based the objectness measure values.\nNone: No masking.\nObject pixels: Masks pixels belonging to the objects, removes background.\nBackground pixels: Masks pixels belonging to the background, removes objects.",
                IsAdvanced = true,
                AvailableTypedOptions = MaskingOptions,
                SelectedTypedOption = MaskingOptions.FindMatchingOrFirst(MaskingMode())
            };

            // Maps the chosen option back onto the two flags and updates the threshold model.
            // Choosing None clears MaskInput but leaves InvertMask as it was. The handler reads
            // m_maskThreshold when it runs, not when it is subscribed, so the assignment further
            // down is in place by then.
            m_maskingMode.PropertyChanged += Update(e =>
            {
                switch (m_maskingMode.SelectedTypedOption.Name)
                {
                    case NoMask:
                        Operation.MaskInput = false;
                        m_maskThreshold.IsEnabled = false;
                        break;
                    case ForegroundMask:
                        Operation.MaskInput = true;
                        Operation.InvertMask = false;
                        m_maskThreshold.IsEnabled = true;
                        m_maskThreshold.SelectionRange = SelectionRange.Inside;
                        break;
                    case BackgroundMask:
                        Operation.MaskInput = true;
                        Operation.InvertMask = true;
                        m_maskThreshold.IsEnabled = true;
                        m_maskThreshold.SelectionRange = SelectionRange.Outside;
                        break;
                }
            });

            // The enabled state and selection range are derived from the operation flags using the
            // same rules as the masking handler. This way the first display matches the selected
            // option.
            m_maskThreshold = new PercentagePropertyModel()
            {
                Id = "MaskThreshold",
                Name = "Masking threshold",
                Description = "Defines the threshold separating objects (above threshold) from background (below threshold).",
                IsAdvanced = true,
                IsEnabled = Operation.MaskInput,
                SelectionRange = Operation.InvertMask ? SelectionRange.Outside : SelectionRange.Inside,
                PercentageValue = Operation.MaskThreshold
            };

            m_maskThreshold.PropertyChanged += Update(nameof(PercentagePropertyModel.PercentageValue), e => Operation.MaskThreshold = m_maskThreshold.PercentageValue);


            m_maintainColorRange = new BooleanPropertyModel()
            {
                Id = "MaintainColorRange",
                Name = "Maintain original color range",
                Description = "The output of this operation will use the complete intensity range and might thus be unrelated to the color range.\nThis parameter selects whether or not this operation adapts the color range to meet the output.",
                IsAdvanced = true,
                Value = Operation.MaintainColorRange
            };

            m_maintainColorRange.PropertyChanged += Update(e => Operation.MaintainColorRange = m_maintainColorRange.Value);


            // Lists every model built above. AddTools receives the same list, so tools attached to
            // any of these models reach m_toolsAdapter.
            Items = new PropertyModelBase[]
            {
                channels,
                m_structure,
                m_brightObjects,
                m_objectSize,
                m_sensitivity,
                m_numIterations,
                m_useLogarithmicSteps,
                m_maskingMode,
                m_maskThreshold,
                m_maintainColorRange
            };
            m_toolsAdapter.AddTools(Items);
        }

        /// <summary>
        /// Ignores propertyName and refreshes every model from the operation, whichever property
        /// changed.
        /// </summary>
        protected override void OperationChanged(string propertyName)
        {
            m_channelsAdapter.SelectedInputs = Operation.Channels;
            m_structure.SelectedTypedOption = StructureOptions.FindMatchingOrFirst(Operation.Structure);
            m_brightObjects.SelectedTypedOption = ObjectTypeOptions.FindMatchingOrFirst(Operation.BrightObjects);

            m_objectSize.LowerKernelSizeInMicroMeters = Operation.MinObjectSize;
            m_objectSize.UpperKernelSizeInMicroMeters = Operation.MaxObjectSize;

            m_sensitivity.Value = Operation.Sensitivity;
            m_numIterations.Value = Operation.NumIterations;
            m_useLogarithmicSteps.Value = Operation.UseLogarithmicSteps;
            // The masking option is recomputed from both flags through MaskingMode, the same way
            // it is during initialization.
            m_maskingMode.SelectedTypedOption = MaskingOptions.FindMatchingOrFirst(MaskingMode());
            // The threshold's range, value and enabled state are set directly from the operation
            // rather than through the masking handler. This keeps them consistent with the flags
            // even when the selected option does not change.
            m_maskThreshold.SelectionRange = Operation.InvertMask ? SelectionRange.Outside : SelectionRange.Inside;
            m_maskThreshold.PercentageValue = Operation.MaskThreshold;
            m_maskThreshold.IsEnabled = Operation.MaskInput;
            m_maintainColorRange.Value = Operation.MaintainColorRange;
        }

        #endregion
    }
}
