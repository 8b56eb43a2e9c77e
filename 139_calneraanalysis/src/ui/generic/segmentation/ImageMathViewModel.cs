/*
 * Builds the settings panel for an image arithmetic operation. It creates one property model per
 * setting, seeds each model from the operation, and writes user edits back through change
 * handlers. Several things depend on the calculation mode and the reference type: which fields are
 * visible, which actions and references are offered, and the reference offset range.
 * OperationChanged therefore re-derives every field from the operation after a mode change, or
 * when the pipeline's selection operation changes its crop setting. UpdateSecondInputPort makes
 * the second input port required and connected only in two-channel mode, and DisposeManaged
 * releases the preview, both adapters and the selection subscription.
 */
using System;
using System.Linq;

using calnera.analysis.core;
// using calnera.analysis.core.extensions; (no such namespace; nothing of it is used here)
using calnera.analysis.impl;
using calnera.analysis.preview;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.binaryImageToImage.operations;
using calnera.analysis.binaryImageToImage.processing;
using calnera.analysis.imageProcessing.operations;
using calnera.analysis.imageProcessing.filters;
using calnera.analysis.utils;
using calnera.processing.settings;
// using calnera.ui.@base.converter; (no such namespace; nothing of it is used here)


namespace calnera.analysis.ui.generic.segmentation
{
    /// <summary>
    /// Settings view model for an ImageMathOperation; the operation holds the values and the
    /// property models mirror it in both directions.
    /// </summary>
    internal class ImageMathViewModel : GenericViewModelBase<ImageMathOperation>
    {
        /// <summary>
        /// Selection operation taken from the pipeline at construction; it stays null when there is
        /// no pipeline or no selection, and then crop changes are not observed.
        /// </summary>
        private readonly SelectionOperation? m_selection;
        /// <summary>
        /// Created first in the constructor, so the null-forgiving access in PreviewModel holds for
        /// the whole lifetime after construction.
        /// </summary>
        private readonly Preview? m_preview;

        /// <summary>
        /// All property model fields are assigned in InitializeProperties, which the constructor
        /// calls; OperationChanged and the handlers dereference them with ! on that basis.
        /// </summary>
        private InputAdapter? m_channel1Adapter;
        private OptionsPropertyModel<CalculationMode>? m_calculationMode;
        private OptionsPropertyModel<CalculationType>? m_calculationType;
        private MultipleOptionsPropertyModel<InputIdentifier>? m_channel2;
        private InputAdapter? m_channel2Adapter;
        private DoublePropertyModel? m_constant;
        private OptionsPropertyModel<ReferenceType>? m_reference;
        private IntegerPropertyModel? m_referenceOffset;
        private OptionsPropertyModel<RescaleType>? m_rescaleType;
        private DoublePropertyModel? m_rescaleFactor;
        private DoublePropertyModel? m_rescaleOffset;
        private BooleanPropertyModel? m_maintainColorRange;

        /// <summary>
        /// Mode choices; the selected item is looked up by value from this array, both at
        /// initialization and in OperationChanged.
        /// </summary>
        private static readonly OptionItem<CalculationMode>[] ModeOptions =
        [
            new OptionItem<CalculationMode> { Name = "Two channels", Value = CalculationMode.Channel },
            new OptionItem<CalculationMode> { Name = "Constant", Value = CalculationMode.Constant },
            new OptionItem<CalculationMode> { Name = "Time Points", Value = CalculationMode.TimePoint },
            new OptionItem<CalculationMode> { Name = "Planes", Value = CalculationMode.Plane }
        ];
        /// <summary>
        /// Actions for two-channel mode, labelled with A for the primary channel and B for the
        /// secondary one.
        /// </summary>
        private static readonly OptionItem<CalculationType>[] ChannelActions =
        [
            new OptionItem<CalculationType> { Name = "Add (A + B)", Value = CalculationType.Sum },
            new OptionItem<CalculationType> { Name = "Subtract (A - B)", Value = CalculationType.Subtract },
            new OptionItem<CalculationType> { Name = "Absolute Difference ( |A - B| )", Value = CalculationType.AbsoluteDifference },
            new OptionItem<CalculationType> { Name = "Multiply (A * B)", Value = CalculationType.Multiply },
            new OptionItem<CalculationType> { Name = "Divide (A / B)", Value = CalculationType.Divide },
            new OptionItem<CalculationType> { Name = "Minimum(A , B)", Value = CalculationType.Minimum },
            new OptionItem<CalculationType> { Name = "Maximum(A , B)", Value = CalculationType.Maximum },
            new OptionItem<CalculationType> { Name = "Average ((A + B) / 2)", Value = CalculationType.Average }
        ];
        /// <summary>
        /// Same eight actions as the two-channel list, relabelled with C for the constant, so
        /// switching between these modes can keep the selected action.
        /// </summary>
        private static readonly OptionItem<CalculationType>[] ConstantActions =
        [
            new OptionItem<CalculationType> { Name = "Add (A + C)", Value = CalculationType.Sum },
            new OptionItem<CalculationType> { Name = "Subtract (A - C)", Value = CalculationType.Subtract },
            new OptionItem<CalculationType> { Name = "Absolute Difference ( |A - C| )", Value = CalculationType.AbsoluteDifference },
            new OptionItem<CalculationType> { Name = "Multiply (A * C)", Value = CalculationType.Multiply },
            new OptionItem<CalculationType> { Name = "Divide (A / C)", Value = CalculationType.Divide },
            new OptionItem<CalculationType> { Name = "Minimum(A , C)", Value = CalculationType.Minimum },
            new OptionItem<CalculationType> { Name = "Maximum(A , C)", Value = CalculationType.Maximum },
            new OptionItem<CalculationType> { Name = "Average ((A + C) / 2)", Value = CalculationType.Average }
        ];
        /// <summary>
        /// Plane mode offers only subtract and divide; in the labels Zi is the current plane and Zr
        /// the reference plane.
        /// </summary>
        private static readonly OptionItem<CalculationType>[] PlaneActions =
        [
            new OptionItem<CalculationType> { Name = "Subtract (Zi - Zr)", Value = CalculationType.Subtract },
            new OptionItem<CalculationType> { Name = "Divide (Zi / Zr)", Value = CalculationType.Divide }
        ];
        /// <summary>
        /// Time-point mode offers the same two actions as plane mode, labelled Ti for the current
        /// time point and Tr for the reference.
        /// </summary>
        private static readonly OptionItem<CalculationType>[] TimePointActions =
        [
            new OptionItem<CalculationType> { Name = "Subtract (Ti - Tr)", Value = CalculationType.Subtract },
            new OptionItem<CalculationType> { Name = "Divide (Ti / Tr)", Value = CalculationType.Divide },
        ];
        /// <summary>
        /// Group names split relative and absolute references; the reference model has GroupOptions
        /// set, so these groups are used there.
        /// </summary>
        private static readonly OptionItem<ReferenceType>[] PlaneReferences =
        [
            new OptionItem<ReferenceType> { Group = "Relative", Name = "Plane Offset (Zi-n)", Value = ReferenceType.Relative },
            new OptionItem<ReferenceType> { Group = "Relative", Name = "Moving Average (Zi-n ... Zi)", Value = ReferenceType.MovingAverage },
            new OptionItem<ReferenceType> { Group = "Absolute", Name = "Plane (Zn)", Value = ReferenceType.Absolute },
            new OptionItem<ReferenceType> { Group = "Absolute", Name = "Global Average (Z1 ... Zn)", Value = ReferenceType.AbsoluteAverage },
        ];
        /// <summary>
        /// Same four reference values as the plane list, worded for time points.
        /// </summary>
        private static readonly OptionItem<ReferenceType>[] TimePointReferences =
        [
            new OptionItem<ReferenceType> { Group = "Relative", Name = "Time Point Offset (Ti-n)", Value = ReferenceType.Relative },
            new OptionItem<ReferenceType> { Group = "Relative", Name = "Moving Average (Ti-n ... Ti)", Value = ReferenceType.MovingAverage },
            new OptionItem<ReferenceType> { Group = "Absolute", Name = "Time Point (Zn)", Value = ReferenceType.Absolute },
            new OptionItem<ReferenceType> { Group = "Absolute", Name = "Global Average (T1 ... Tn)", Value = ReferenceType.AbsoluteAverage },
        ];
        /// <summary>
        /// Rescale choices; only ByFactor makes the factor and offset fields visible.
        /// </summary>
        private static readonly OptionItem<RescaleType>[] RescaleOptions =
        [
            new OptionItem<RescaleType> { Name = "None", Value = RescaleType.None },
            new OptionItem<RescaleType> { Name = "By factor", Value = RescaleType.ByFactor },
            new OptionItem<RescaleType> { Name = "Automatically", Value = RescaleType.Automatically }
        ];

        /// <summary>
        /// Non-null after construction because the constructor always creates the preview.
        /// </summary>
        public override IPreviewViewModel PreviewModel => m_preview!;

        /// <summary>
        /// The preview and the selection subscription are set up before InitializeProperties, so
        /// the models are built with the operation already wired.
        /// </summary>
        public ImageMathViewModel(Experiment experiment, ImageMathOperation operation)
            : base(experiment, operation)
        {
            m_preview = new(experiment, operation);
            // Reached through Pipeline with ?., so an operation without a pipeline leaves
            // m_selection null instead of throwing.
            m_selection = Operation.Pipeline?.GetSelectionOperation();
            if (m_selection is not null)
                m_selection.PropertyChanged += Selection_PropertyChanged;
            InitializeProperties();
        }

        /// <summary>
        /// Unsubscribing stops the selection operation from keeping this object alive and from
        /// calling OperationChanged after disposal.
        /// </summary>
        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            if (m_selection is not null)
                m_selection.PropertyChanged -= Selection_PropertyChanged;
            m_preview?.Dispose();
            m_channel1Adapter?.Dispose();
            m_channel2Adapter?.Dispose();
        }

        /// <summary>
        /// Connects both input ports through the shared helper; the two calls differ only in their
        /// last argument.
        /// </summary>
        public override void InitializeOperation()
        {
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[1], 1, 1);
        }

        /// <summary>
        /// Any mode other than Channel, Constant and Plane falls to the time-point actions, so a
        /// new mode gets that list until it has its own case.
        /// </summary>
        private OptionItem<CalculationType>[] Actions()
        {
            switch (Operation.CalculationMode)
            {
                case CalculationMode.Channel : return ChannelActions;
                case CalculationMode.Constant : return ConstantActions;
                case CalculationMode.Plane : return PlaneActions;
                default : return TimePointActions;
            }
        }
        /// <summary>
        /// Only plane and time-point modes compare against a reference, so the reference and offset
        /// fields are shown only for them.
        /// </summary>
        private bool HasReference()
        {
            var calculationMode = Operation.CalculationMode;
            return calculationMode is CalculationMode.Plane or CalculationMode.TimePoint;
        }
        /// <summary>
        /// Every mode other than TimePoint gets the plane wording, including Channel and Constant,
        /// where the field is hidden anyway.
        /// </summary>
        private string ReferenceDescription()
        {
            return Operation.CalculationMode == CalculationMode.TimePoint
                ? "The reference time points to consider for calculation."
                : "The reference planes to consider for calculation.";
        }
        /// <summary>
        /// Every mode other than Plane gets the time-point list, which is harmless for Channel and
        /// Constant because the reference field is hidden there.
        /// </summary>
        private OptionItem<ReferenceType>[] References()
        {
            return Operation.CalculationMode == CalculationMode.Plane
                ? PlaneReferences
                : TimePointReferences;
        }
        /// <summary>
        /// The label follows what the integer means: a count for averages, an index for Absolute,
        /// and an offset for Relative and any other value.
        /// </summary>
        private string OffsetName()
        {
            return Operation.Reference switch
            {
                ReferenceType.MovingAverage or ReferenceType.AbsoluteAverage => Operation.CalculationMode == CalculationMode.TimePoint
                    ? "Number of time points"
                    : "Number of planes",
                ReferenceType.Absolute => Operation.CalculationMode == CalculationMode.TimePoint
                    ? "Time point"
                    : "Plane",
                _ => Operation.CalculationMode == CalculationMode.TimePoint
                    ? "Time point offset"
                    : "Plane offset"
            };
        }
        /// <summary>
        /// Both switches cover exactly the four reference types and throw on anything else; this
        /// runs in InitializeProperties and OperationChanged, so a new reference type must be added
        /// here before it can be selected.
        /// </summary>
        private string OffsetDescription()
        {
            if (Operation.CalculationMode == CalculationMode.TimePoint)
            {
                return Operation.Reference switch
                {
                    ReferenceType.Absolute => "The time point to be used as reference.",
                    ReferenceType.AbsoluteAverage => "The number of time points beginning from the first to be used as an average reference.",
                    ReferenceType.MovingAverage => "The number of time points before and after the currently analyzed time point to be used as an average reference.",
                    ReferenceType.Relative => "The offset to a prior time point to be used as a reference.",
                    _ => throw new NotImplementedException("Unknown reference type" + Operation.Reference)
                };
            }
            else
            {
                return Operation.Reference switch
                {
                    ReferenceType.Absolute => "The plane to be used as reference.",
                    ReferenceType.AbsoluteAverage => "The number of planes beginning from the first to be used as an average reference.",
                    ReferenceType.MovingAverage => "The number of planes before and after the currently analyzed plane to be used as an average reference.",
                    ReferenceType.Relative => "The offset to a prior plane to be used as a reference.",
                    _ => throw new NotImplementedException("Unknown reference type" + Operation.Reference)
                };
            }
        }
        /// <summary>
        /// Only a relative reference can point backwards, so only Relative gets a negative minimum;
        /// the other types start at 1. Example: 10 planes gives -(min(32, 9)) = -9, 50 planes gives
        /// -32, and a single plane gives 0.
        /// </summary>
        private int MinOffsetCount()
        {
            if (Operation.Reference != ReferenceType.Relative)
                return 1;
            // Without a known extent there is no size to bound by, so the range falls back to the
            // fixed limit of 32.
            var extent = Operation.GetPrimaryOutputPort().Extent;
            if (extent is null)
                return -32;
            // Time-point mode counts along T, and every other mode counts along Z.
            var offsetSize = Operation.CalculationMode == CalculationMode.TimePoint
                ? extent.CompleteBounds.SizeT
                : extent.CompleteBounds.SizeZ;
            // Queries the pipeline again instead of using m_selection; when cropping is on, the
            // cropped size replaces the full size.
            if (Operation.Pipeline?.GetSelectionOperation()?.CropToBounds == true)
                offsetSize = Operation.CalculationMode == CalculationMode.TimePoint
                    ? extent.CroppedBounds.SizeT
                    : extent.CroppedBounds.SizeZ;
            return -(Math.Max(0, Math.Min(32, offsetSize - 1)));
        }
        /// <summary>
        /// Upper bound matching MinOffsetCount. With 5 time points, Relative gives -4 to 4,
        /// MovingAverage and AbsoluteAverage give 1 to 4, and Absolute gives 1 to 5.
        /// </summary>
        private int MaxOffsetCount()
        {
            var extent = Operation.GetPrimaryOutputPort().Extent;
            // Same fallback as the minimum, giving -32 to 32 while the extent is unknown.
            if (extent is null)
                return 32;
            var offsetSize = Operation.CalculationMode == CalculationMode.TimePoint
                ? extent.CompleteBounds.SizeT
                : extent.CompleteBounds.SizeZ;
            if (Operation.Pipeline?.GetSelectionOperation()?.CropToBounds == true)
                offsetSize = Operation.CalculationMode == CalculationMode.TimePoint
                    ? extent.CroppedBounds.SizeT
                    : extent.CroppedBounds.SizeZ;
            // An absolute reference is a position inside the stack, so it may reach the full size
            // rather than size - 1.
            if (Operation.Reference == ReferenceType.Absolute)
                return offsetSize;
            // Capped at 32 and never negative, so a size of 0 or 1 yields 0.
            return Math.Max(0, Math.Min(32, offsetSize - 1));
        }
        /// <summary>
        /// Each model is created, stored in its field and given a handler that writes back to the
        /// operation; Items then fixes the list in this order.
        /// </summary>
        private void InitializeProperties()
        {
            // Input
            var channel1 = new MultipleOptionsPropertyModel<InputIdentifier>()
            {
                Id = "Channels",
                Name = "Channel",
                OptionType = "Channel",
                Description = "The primary channel to be used for computation.",
                MaximumNumberOfOptions = 1
            };
            // The adapter ties the primary input port to the channel model and is seeded with the
            // operation's current channels.
            m_channel1Adapter = new InputAdapter(Operation.GetPrimaryInputPort(), channel1)
            {
                SelectedInputs = Operation.Channels
            };
            // The handler reads the selection back through the adapter, so the operation receives
            // the adapter's converted inputs rather than the raw options.
            channel1.PropertyChanged += Update("SelectedTypedOptions", e =>
            {
                Operation.Channels = m_channel1Adapter.SelectedInputs;
            });
            // Operation
            var calculationMode = new OptionsPropertyModel<CalculationMode>()
            {
                Id = "CalculationMode",
                Name = "Mode",
                Description = "Select what to compute together.",
                AvailableTypedOptions = ModeOptions,
                SelectedTypedOption = ModeOptions.FindMatchingOrFirst(Operation.CalculationMode)
            };
            m_calculationMode = calculationMode;
            // Registered without a property name, unlike most handlers here; it updates the second
            // port first and then refreshes all dependent fields through OperationChanged.
            calculationMode.PropertyChanged += Update(e =>
            {
                Operation.CalculationMode = m_calculationMode.SelectedTypedOption!.Value;
                UpdateSecondInputPort();
                OperationChanged("CalculationMode");
            });
            // The action list depends on the mode, so it is chosen from the operation's current
            // mode before the model exists.
            OptionItem<CalculationType>[] actions = Actions();
            var calculationType = new OptionsPropertyModel<CalculationType>()
            {
                Id = "CalculationType",
                Name = "Action",
                Description = "Select how to compute it together.",
                AvailableTypedOptions = actions,
                SelectedTypedOption = actions.FindMatchingOrFirst(Operation.CalculationType)
            };
            m_calculationType = calculationType;
            calculationType.PropertyChanged += Update("SelectedTypedOption", e =>
            {
                Operation.CalculationType = m_calculationType.SelectedTypedOption!.Value;
            });
            // Visible only in two-channel mode; OperationChanged updates this when the mode
            // changes.
            var channel2 = new MultipleOptionsPropertyModel<InputIdentifier>()
            {
                Id = "SecondaryChannel",
                Name = "2nd channel",
                OptionType = "Channel",
                Description = "The secondary channel to be used for computation.",
                MaximumNumberOfOptions = 1,
                IsVisible = Operation.CalculationMode == CalculationMode.Channel
            };
            m_channel2 = channel2;
            // Wraps the second input port directly, and its selection is a one-element list built
            // from SecondaryChannel.
            m_channel2Adapter = new InputAdapter(Operation.InputPorts[1], m_channel2)
            {
                SelectedInputs = [Operation.SecondaryChannel]
            };
            channel2.PropertyChanged += Update("SelectedTypedOptions", e =>
            {
                // An empty or null selection stores the default value as SecondaryChannel.
                Operation.SecondaryChannel = m_channel2Adapter.SelectedInputs?.FirstOrDefault();
            });
            var constant = new DoublePropertyModel()
            {
                Id = "Constant",
                Name = "Constant",
                Description = "The constant value to be used for computation.",
                IsVisible = Operation.CalculationMode == CalculationMode.Constant,
                Value = Operation.Constant
            };
            m_constant = constant;
            constant.PropertyChanged += Update("Value", e =>
            {
                Operation.Constant = m_constant.Value;
            });
            // Computed once and shared by the reference and offset models, so both appear and hide
            // together.
            bool hasReference = HasReference();
            OptionItem<ReferenceType>[] references = References();
            var reference = new OptionsPropertyModel<ReferenceType>()
            {
                Id = "Reference",
                Name = "Reference",
                Description = ReferenceDescription(),
                GroupOptions = true,
                IsVisible = hasReference,
                AvailableTypedOptions = references,
                SelectedTypedOption = references.FindMatchingOrFirst(Operation.Reference)
            };
            m_reference = reference;
            // A new reference type changes the valid offset range, so the bounds are recomputed at
            // once; the offset's name and description are refreshed in OperationChanged.
            reference.PropertyChanged += Update("SelectedTypedOption", e =>
            {
                Operation.Reference = m_reference.SelectedTypedOption!.Value;
                // m_referenceOffset is assigned further down, so this ! relies on the handler
                // firing only after InitializeProperties has finished.
                m_referenceOffset!.Minimum = MinOffsetCount();
                m_referenceOffset!.Maximum = MaxOffsetCount();
            });
            // Bounds are set in the initializer before Value, from the same reference type and
            // extent that the handler uses later.
            var referenceOffset = new IntegerPropertyModel()
            {
                Id = "ReferenceOffset",
                Name = OffsetName(),
                Description = OffsetDescription(),
                Minimum = MinOffsetCount(),
                Maximum = MaxOffsetCount(),
                IsVisible = hasReference,
                Value = Operation.ReferenceOffset
            };
            m_referenceOffset = referenceOffset;
            referenceOffset.PropertyChanged += Update("Value", e =>
            {
                Operation.ReferenceOffset = m_referenceOffset.Value;
            });
            var rescaleSeparator = new SeparatorModel()
            {
                Id = "RescaleSeparator",
                Name = "Intensity Rescale",
                Description = "The output of this operation can use the complete intensity range and might thus be unrelated to the color range.\nThis parameter selects whether or not this operation adapts the color range to meet the output.",
                IsAdvanced = true
            };
            var rescaleType = new OptionsPropertyModel<RescaleType>()
            {
                Id = "RescaleType",
                Name = "Type",
                Description = "Select how to map the result to the pixel type range.",
                IsAdvanced = true,
                AvailableTypedOptions = RescaleOptions,
                SelectedTypedOption = RescaleOptions.FindMatchingOrFirst(Operation.RescaleType)
            };
            m_rescaleType = rescaleType;
            // Registered without a property name; it toggles the factor and offset fields
            // together, so they are always shown or hidden as a pair.
            rescaleType.PropertyChanged += Update(e =>
            {
                Operation.RescaleType = m_rescaleType.SelectedTypedOption!.Value;
                m_rescaleFactor!.IsVisible = m_rescaleOffset!.IsVisible = Operation.RescaleType == RescaleType.ByFactor;
            });
            var rescaleFactor = new DoublePropertyModel()
            {
                Id = "RescaleFactor",
                Name = "Factor",
                Description = "Set a factor to be multiplied with the result. The factor is applied before adding the offset.",
                IsAdvanced = true,
                IsVisible = Operation.RescaleType == RescaleType.ByFactor,
                Value = Operation.RescaleFactor
            };
            m_rescaleFactor = rescaleFactor;
            rescaleFactor.PropertyChanged += Update("Value", e =>
            {
                Operation.RescaleFactor = m_rescaleFactor.Value;
            });
            var rescaleOffset = new DoublePropertyModel()
            {
                Id = "RescaleOffset",
                Name = "Offset",
                Description = "Set a constant to be added to the result. The offset is applied after multiplying the factor.",
                IsAdvanced = true,
                IsVisible = Operation.RescaleType == RescaleType.ByFactor,
                Value = Operation.RescaleOffset
            };
            m_rescaleOffset = rescaleOffset;
            rescaleOffset.PropertyChanged += Update("Value", e =>
            {
                Operation.RescaleOffset = m_rescaleOffset.Value;
            });
            var maintainColorRange = new BooleanPropertyModel()
            {
                Id = "MaintainColorRange",
                Name = "Maintain original color range",
                Description = "The output of this operation will use the complete intensity range and might thus be unrelated to the color range.\nThis parameter selects whether or not this operation adapts the color range to meet the output.",
                IsAdvanced = true,
                Value = Operation.MaintainColorRange
            };
            m_maintainColorRange = maintainColorRange;
            maintainColorRange.PropertyChanged += Update(e =>
            {
                Operation.MaintainColorRange = m_maintainColorRange.Value;
            });

            // Includes the separator, which has no field and no handler because it holds no value.
            Items =
            [
                channel1,
                m_calculationMode,
                m_calculationType,
                m_channel2,
                m_constant,
                m_reference,
                m_referenceOffset,
                rescaleSeparator,
                m_rescaleType,
                m_rescaleFactor,
                m_rescaleOffset,
                m_maintainColorRange
            ];
        }
        /// <summary>
        /// Override method to update UI Fields based on the current settings of the operation
        /// </summary>
        protected override void OperationChanged(string propertyName)
        {
            // propertyName is not used: every field is refreshed from the operation whichever
            // property changed.
            m_channel1Adapter!.SelectedInputs = Operation.Channels;
            m_calculationMode!.SelectedTypedOption = ModeOptions.FindMatchingOrFirst(Operation.CalculationMode);
            OptionItem<CalculationType>[] actions = Actions();
            // The option list is replaced before the selection is set, so the selected item comes
            // from the list for the current mode.
            m_calculationType!.AvailableTypedOptions = actions;
            m_calculationType!.SelectedTypedOption = actions.FindMatchingOrFirst(Operation.CalculationType);
            m_channel2!.IsVisible = Operation.CalculationMode == CalculationMode.Channel;
            m_channel2Adapter!.SelectedInputs = [Operation.SecondaryChannel];
            m_constant!.IsVisible = Operation.CalculationMode == CalculationMode.Constant;
            m_constant!.Value = Operation.Constant;
            bool hasReference = HasReference();
            OptionItem<ReferenceType>[] references = References();
            m_reference!.Description = ReferenceDescription();
            m_reference!.IsVisible = hasReference;
            m_reference!.AvailableTypedOptions = references;
            // The reference list is swapped before selecting, for the same reason as the actions.
            m_reference!.SelectedTypedOption = references.FindMatchingOrFirst(Operation.Reference);
            m_referenceOffset!.Name = OffsetName();
            m_referenceOffset!.Description = OffsetDescription();
            // Bounds are reassigned before the value, so the value is set against the range for
            // the current reference type and crop.
            m_referenceOffset!.Minimum = MinOffsetCount();
            m_referenceOffset!.Maximum = MaxOffsetCount();
            m_referenceOffset!.IsVisible = hasReference;
            m_referenceOffset!.Value = Operation.ReferenceOffset;
            m_rescaleType!.AvailableTypedOptions = RescaleOptions;
            m_rescaleType!.SelectedTypedOption = RescaleOptions.FindMatchingOrFirst(Operation.RescaleType);
            m_rescaleFactor!.IsVisible = Operation.RescaleType == RescaleType.ByFactor;
            m_rescaleFactor!.Value = Operation.RescaleFactor;
            m_rescaleOffset!.IsVisible = Operation.RescaleType == RescaleType.ByFactor;
            m_rescaleOffset!.Value = Operation.RescaleOffset;
            m_maintainColorRange!.Value = Operation.MaintainColorRange;
        }
        /// <summary>
        /// Cropping changes the size that MinOffsetCount and MaxOffsetCount read, so a CropToBounds
        /// change triggers a full refresh; other selection properties are ignored.
        /// </summary>
        private void Selection_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Update Offset limits if "Crop To Bounds" changed
            if (e.PropertyName is "CropToBounds")
                OperationChanged("ReferenceOffset");
        }

        /// <summary>
        /// Two-channel mode makes the second port required and connects it to a channel; every
        /// other mode makes the port optional and disconnects it.
        /// </summary>
        private void UpdateSecondInputPort()
        {
            if (Operation.CalculationMode == CalculationMode.Channel)
            {
                Operation.InputPorts[1].MustBeConnected = true;
                var channels = StorageFactory.FindChannels(Operation.InputPorts[1]);
                // Prefers a channel not already used on the first port. Example: with port 0 on A
                // and candidates [A, B], B is chosen; with only [A], the fallback picks A; with no
                // channel list, the connection is set to null.
                var newObjset = channels?.FirstOrDefault(channel => Operation.InputPorts[0].Channels.All(ch => ch.Id != channel.Id));
                newObjset ??= channels?.FirstOrDefault();
                Operation.InputPorts[1].SetConnection(newObjset);
            }
            else
            {
                Operation.InputPorts[1].MustBeConnected = false;
                // The cast to InputId picks the SetConnection overload that takes an InputId when
                // passing null.
                Operation.InputPorts[1].SetConnection((InputId)null);
            }
        }
    }
}
