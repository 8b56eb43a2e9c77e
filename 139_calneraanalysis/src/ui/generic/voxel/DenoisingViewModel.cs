/*
 * Builds the settings panel for a denoising operation by wrapping its channels, method, diameter,
 * strength, rank and intensity range in property models. Each model's change handler writes the
 * edited value straight back into the operation. OperationChanged works the other way and
 * refreshes every model from the operation. The selected method decides the diameter's
 * description, maximum and accessible range, and which method-specific parameters are visible;
 * changing the method calls OperationChanged so all of these are recomputed. InitializeOperation
 * connects the input and seeds the diameter and intensity range from the primary input's extent.
 */
using System.Collections.Generic;
using System.ComponentModel;

using calnera.analysis.core;
using calnera.analysis.imageProcessing;
// using calnera.analysis.imageSegmentations; (no such namespace; nothing of it is used here)
using calnera.analysis.imageToImage;
using calnera.analysis.imageToImage.operations;
// using calnera.analysis.ui.generic.wpf.properties; (no such namespace; nothing of it is used here)
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
// using calnera.analysis.ui.wpf.GenericOperationViews.AdvancedParametersView; (no such namespace; nothing of it is used here)
// using calnera.analysis.ui.wpf.GenericOperationViews.GeneralParametersView; (no such namespace; nothing of it is used here)
// using calnera.analysis.ui.wpf.Renderings; (no such namespace; nothing of it is used here)
using calnera.analysis.ui.wpf.tools;
// using calnera.analysis.ui.wpf.utils; (no such namespace; nothing of it is used here)
using calnera.analysis.utils;
using calnera.ImageAbstraction;

// using ObjectStore; (no such namespace; nothing of it is used here)

namespace calnera.analysis.ui.generic.voxel
{
    /// <summary>
    /// View model for DenoisingImageToImageOperation; the models created here are read by the base
    /// class through Items, PreviewModel and ToolModel.
    /// </summary>
    internal class DenoisingViewModel : GenericViewModelBase<DenoisingImageToImageOperation>
    {
        /// <summary>
        /// Default diameter counted in pixels; InitializeOperation multiplies it by the smallest
        /// pixel size, so a minimum pixel size of 0.4 gives a diameter of 2.0.
        /// </summary>
        private const int DefaultKernelSize = 5;

        Preview m_preview;
        ToolsAdapter m_toolsAdapter;
        InputAdapter m_channelsAdapter;
        OptionsPropertyModel<string> m_method;
        KernelPropertyModel m_diameter;
        KernelAdapter m_kernelAdapter;
        PercentagePropertyModel m_strengthPercentage;
        DoublePropertyModel m_strength;
        PercentagePropertyModel m_rank;
        IntensityDifferencePropertyModel m_intensityRange;
        IntensityDifferenceAdapter m_intensityRangeAdapter;

        /// <summary>
        /// Picks the starting intensity range. A null extent, or any pixel type other than the
        /// three unsigned integer types, falls back to 0.2; each integer type gets its own fixed
        /// value.
        /// </summary>
        private static double DefaultIntensityRange(Extent extent)
        {
            if (extent == null)
            {
                return 0.2;
            }

            switch (extent.PixelType)
            {
                case PixelType.UInt8:
                    return 51.0;
                case PixelType.UInt16:
                    return 13107.0;
                case PixelType.UInt32:
                    return 858993459.0;
                default:
                    return 0.2;
            }
        }

        /// <summary>
        /// Help text for the diameter, chosen by method name; any method not listed here, for
        /// example Bilateral, gets an empty description.
        /// </summary>
        private string DiameterDescription()
        {
            switch (Operation.Method)
            {
                case "CurvatureFlow":
                    return "The size of the structures to be preserved.\nAnisotropic diffusion is an iterative process, hence the diameter (halfed) reflects the total number of calculations.";
                case "DiscreteGaussian":
                    return "The size of the structures to be preserved.\nDuring the execution a Gaussian smoothing kernel is created with a size matching the diameter.";
                case "Mean":
                case "Median":
                    return "The size of the structures to be preserved.\nIt describes the size of the local neighborhood.";
                case "ParticleEnhancement":
                    return "The size of the structures to be extracted.\nDuring the execution a restoration kernel is created with a size matching the diameter.";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Upper bound for the diameter kernel. CurvatureFlow and DiscreteGaussian allow 511, the
        /// other listed methods allow 255, and any unlisted method gets 256.
        /// </summary>
        private int MaxDiameter()
        {
            switch (Operation.Method)
            {
                case "CurvatureFlow": return 511; // (255 * 2) + 1
                case "DiscreteGaussian": return 511; // (255 * 2) + 1
                case "Mean": return 255;
                case "Median": return 255;
                case "ParticleEnhancement": return 255;
                default: return 256;
            }
        }

        /// <summary>
        /// Value for the diameter's AccessibleRangePercentage: 0.25 for CurvatureFlow and
        /// DiscreteGaussian, 0.5 for every other method.
        /// </summary>
        private double AccessibleDiameterRange()
        {
            switch (Operation.Method)
            {
                case "CurvatureFlow": return 0.25;
                case "DiscreteGaussian": return 0.25;
                default: return 0.5;
            }
        }

        public override IPreviewViewModel PreviewModel => m_preview;
        public override IToolsViewModel ToolModel => m_toolsAdapter;

        /// <summary>
        /// The preview must exist before InitializeProperties runs, because the intensity-range
        /// adapter built there reads m_preview.ViewerContext.
        /// </summary>
        public DenoisingViewModel(Experiment experiment, DenoisingImageToImageOperation operation) : base(experiment, operation)
        {
            m_preview = new Preview(experiment, operation);
            m_toolsAdapter = new ToolsAdapter();

            InitializeProperties();
        }

        /// <summary>
        /// The null-conditional calls leave out any adapter that was never created. The property
        /// models themselves are not disposed here.
        /// </summary>
        protected override void DisposeManaged()
        {
            base.DisposeManaged();

            m_preview?.Dispose();
            m_toolsAdapter?.Dispose();
            m_channelsAdapter?.Dispose();
            m_kernelAdapter?.Dispose();
            m_intensityRangeAdapter?.Dispose();
        }

        /// <summary>
        /// Runs when the operation is set up, apart from the constructor; it wires the first input
        /// port and switches the object colours to custom mode.
        /// </summary>
        public override void InitializeOperation()
        {
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);
            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.CUSTOM);

            var extent = Operation.GetPrimaryInputPort().Extent;

            // With no extent yet, the operation keeps whatever diameter and intensity range it
            // already has.
            if (extent != null)
            {
                Operation.Diameter = DefaultKernelSize * extent.PixelSize.Minimum;
                Operation.IntensityRange = DefaultIntensityRange(extent);
            }
        }

        private void InitializeProperties()
        {
            // Channel selector; InputAdapter translates between its options and the operation's
            // channel list, starting from Operation.Channels.
            var channelsProperties = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "Channels",
                Name = "Channels",
                OptionType = "Channel",
                Description = "Select channels to which this filter should be applied.",
            };
            
            m_channelsAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), channelsProperties)
            {
                SelectedInputs = Operation.Channels
            };

            // Copies the adapter's current selection into the operation whenever the selected
            // options change.
            channelsProperties.PropertyChanged += Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions), (e) =>
            {
                Operation.Channels = m_channelsAdapter.SelectedInputs;
            });

            m_method = new OptionsPropertyModel<string>()
            {
                Id = "Method",
                Name = "Method",
                Description = "Select the thresholding method to apply.",
                AvailableTypedOptions = DenoisingImageToImageOperation.MethodOptions,
                SelectedTypedOption = DenoisingImageToImageOperation.MethodOptions.FindMatchingOrFirst(Operation.Method)
            };

            // Unlike the other handlers this one is not tied to a property name. After storing the
            // method it calls OperationChanged, which refreshes the diameter limits and text and
            // the method-specific visibility.
            m_method.PropertyChanged += Update((e) =>
            {
                Operation.Method = m_method.SelectedTypedOption.Value;
                OperationChanged(nameof(DenoisingImageToImageOperation.Method));
            });

            // Description, maximum and accessible range come from the method selected at
            // construction; OperationChanged recomputes them when the method changes.
            m_diameter = new KernelPropertyModel
            {
                Id = "Diameter",
                Name = "Diameter",
                Description = DiameterDescription(),
                MinimumKernelSize = 1,
                MaximumKernelSize = MaxDiameter(),
                AccessibleRangePercentage = AccessibleDiameterRange(),
                KernelSizeInMicroMeters = Operation.Diameter
            };

            // The kernel tool is attached to the diameter model, so AddTools can pick it up later
            // from Items.
            m_diameter.Tools = new IToolModel[]
            {
                new KernelToolModel(m_diameter)
            };

            m_diameter.PropertyChanged += Update(nameof(KernelPropertyModel.KernelSizeInMicroMeters), (e) =>
            {
                Operation.Diameter = m_diameter.KernelSizeInMicroMeters;
            });

            // Visible only for CurvatureFlow. The same condition is repeated in OperationChanged,
            // and the two must stay in step.
            m_strengthPercentage = new PercentagePropertyModel
            {
                Id = "StrengthPercentage",
                Name = "Strength",
                Description = "The amount of blurring performed per calculation.\nAnisotropic diffusion is based on differential equations, the strength controls the time step between each update.",
                IsAdvanced = true,
                PercentageValue = Operation.StrengthPercentage,
                IsVisible = Operation.Method == "CurvatureFlow"
            };

            m_strengthPercentage.PropertyChanged += Update(nameof(PercentagePropertyModel.PercentageValue), (e) =>
            {
                Operation.StrengthPercentage = m_strengthPercentage.PercentageValue;
            });

            // Shown only for ParticleEnhancement; the minimum of 0.0001 keeps the strength above
            // zero.
            m_strength = new DoublePropertyModel
            {
                Id = "Strength",
                Name = "Strength",
                Description = "The amount of denoising.\nA high value shows more background, a low value shows less background, but also has little effect on the data.",
                IsAdvanced = true,
                Minimum = 0.0001,
                IsVisible = Operation.Method == "ParticleEnhancement",
                Value = Operation.Strength
            };

            m_strength.PropertyChanged += Update(nameof(DoublePropertyModel.Value), (e) =>
            {
                Operation.Strength = m_strength.Value;
            });

            // Shown only for Median. As the description says, 0% behaves like a minimum filter and
            // 100% like a maximum filter.
            m_rank = new PercentagePropertyModel
            {
                Id = "Rank",
                Name = "Rank",
                Description = "The location of the intensity value within the ordered sequence.\nA value lower than 50% favors lower intensity values.\nA value higher than 50% favors higher intensity values.\n\nUsing a rank of 0% basically returns the minimum intensity in the environment of a pixel.\nUsing a rank of 100% basically returns the maximum intensity in the environment of a pixel.",
                IsAdvanced = true,
                IsVisible = Operation.Method == "Median",
                PercentageValue = Operation.Rank,
            };

            m_rank.PropertyChanged += Update(nameof(PercentagePropertyModel.PercentageValue), (e) =>
            {
                Operation.Rank = m_rank.PercentageValue;
            });

            // Shown only for Bilateral; the selection range is set to Above for its tool.
            m_intensityRange = new IntensityDifferencePropertyModel
            {
                Id = "IntensityRange",
                Name = "Sensitivity",
                Description = "The similarity (how close pixels are) in the intensity range.\nA high value may also remove structures within the signal you want to preserve and a far too high value can remove edges.",
                SelectionRange = SelectionRange.Above,
                IsVisible = Operation.Method == "Bilateral",
                Value = Operation.IntensityRange
            };

            // The tool receives the operation and the channel adapter, so it can work on the
            // currently selected channels.
            m_intensityRange.Tools = new IToolModel[]
            {
                new IntensityDifferenceToolModel(Operation, m_intensityRange, m_channelsAdapter)
            };

            m_intensityRange.PropertyChanged += Update(nameof(IntensityDifferencePropertyModel.Value), (e) =>
            {
                Operation.IntensityRange = m_intensityRange.Value;
            });

            // Needs both m_preview.ViewerContext and m_channelsAdapter, so it must come after both
            // have been created.
            m_intensityRangeAdapter = new IntensityDifferenceAdapter(m_preview.ViewerContext, m_intensityRange, m_channelsAdapter, PropertyViewLayoutContainer);

            // Items has to be assigned before AddTools, which collects the tools attached to these
            // models.
            Items = new List<PropertyModelBase> { channelsProperties, m_method, m_diameter, m_strengthPercentage, m_strength, m_rank, m_intensityRange };
            m_toolsAdapter.AddTools(Items);

            // Ties the diameter model to the operation and its primary input port; it is created
            // last, once m_diameter exists.
            m_kernelAdapter = new KernelAdapter(Operation, Operation.GetPrimaryInputPort(), new[] { m_diameter });
        }

        /// <summary>
        /// Pushes the operation's current values back into every model. It is also called from the
        /// method handler after a method switch.
        /// </summary>
        protected override void OperationChanged(string propertyName)
        {
            m_channelsAdapter.SelectedInputs = Operation.Channels;

            m_method.SelectedTypedOption = DenoisingImageToImageOperation.MethodOptions.FindMatchingOrFirst(Operation.Method);

            // The method-dependent limits and text are updated before the diameter value is
            // assigned, so the value is set against the new maximum.
            m_diameter.Description = DiameterDescription();
            m_diameter.MaximumKernelSize = MaxDiameter();
            m_diameter.AccessibleRangePercentage = AccessibleDiameterRange();
            m_diameter.KernelSizeInMicroMeters = Operation.Diameter;

            m_strengthPercentage.PercentageValue = Operation.StrengthPercentage;
            // The visibility rules here match those set in InitializeProperties: strength
            // percentage for CurvatureFlow, strength for ParticleEnhancement, rank for Median, and
            // intensity range for Bilateral.
            m_strengthPercentage.IsVisible = Operation.Method == "CurvatureFlow";

            m_strength.Value = Operation.Strength;
            m_strength.IsVisible = Operation.Method == "ParticleEnhancement";

            m_rank.IsVisible = Operation.Method == "Median";
            m_rank.PercentageValue = Operation.Rank;

            // The intensity range value is refreshed even while the model is hidden, so it shows
            // the operation's value once Bilateral is selected.
            m_intensityRange.IsVisible = Operation.Method == "Bilateral";
            m_intensityRange.Value = Operation.IntensityRange;
        }
    }
}
