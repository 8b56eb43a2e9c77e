/*
 * Builds the settings panel for a seeded segmentation operation: the seeding method, the seeding
 * channel, a seed detection percentage and an area size filter, followed by region-growing
 * properties supplied by a separate view model. Each property model writes edits into the
 * operation through PropertyChanged handlers passed through Update. OperationChanged copies the
 * operation's values back into the models. InitializeOperation connects both input ports and, when
 * the primary input has an extent, derives the distance, threshold and area defaults from it.
 */
#nullable enable

using System;
using System.Linq;

using calnera.analysis.core;
using calnera.analysis.seededsegmentation;
using calnera.analysis.seededsegmentation.operations;
// using calnera.analysis.ui.extensions; (no such namespace; nothing of it is used here)
using calnera.analysis.ui.generic.objects;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
// using calnera.analysis.ui.wpf.layout; (no such namespace; nothing of it is used here)
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;

namespace calnera.analysis.ui.generic.segmentation;

internal class SeededRegionGrowingViewModel : GenericViewModelBase<SeededSegmentationOperation>
{
	/// <summary>
	/// These are the choices for the method dropdown; FindMatchingOrFirst picks the entry matching
	/// the operation's value, or the first one if none matches.
	/// </summary>
	private static readonly OptionItem<SeedingType>[] Seedings = new[]
	{
		new OptionItem<SeedingType> { Name = "Nucleus-based", Value = SeedingType.NucleusBased },
		new OptionItem<SeedingType> { Name = "Membrane-based", Value = SeedingType.MembraneBased }
	};

	/// <summary>
	/// A distance in pixels, turned into physical units in InitializeOperation by multiplying it by
	/// the smallest pixel size; with a pixel size of 0.5 this gives 63.5.
	/// </summary>
	public const int DefaultDistance = 127;

	// Needed at least for the PreviewViewModel.
	private readonly Preview m_preview;
	private readonly ToolsAdapter m_toolsAdapter;
	private MultipleOptionsPropertyModel<ChannelIdentifierWithComponent> m_seedingChannel;
	private OptionsPropertyModel<SeedingType> m_seedingMethod;
	private ChannelWithComponentAdapter m_seededChannelAdapter;
	private PercentagePropertyModel m_seedDetection;
	private UnitRangeSettingPropertyModel m_sizeFilter;
	private ToolRequiredPreviewAdapter m_sizeFilterToolPreviewAdapter;
	private readonly IRegionGrowingViewModel m_regionGrowingViewModel;

	private static UnitRangeSetting DefaultAreaInMicroMeter(Extent extent)
	{
		// The full image area in physical units. For example, bounds of 1000 by 800 pixels at a
		// pixel size of 0.2 by 0.2 give 32000, so the default range is 32 to 1600.
		var maxArea = extent.CompleteBounds.SizeX * extent.CompleteBounds.SizeY * extent.PixelSize.X * extent.PixelSize.Y;
		return new UnitRangeSetting { Type = UnitType.Area, LowerValue = 0.001 * maxArea, UpperValue = 0.05 * maxArea };
	}
	private static string GetSeedingChannelName(SeedingType seeding)
	{
		// The label is recomputed at construction, on every method change and in OperationChanged,
		// so it always matches the selected method.
		return seeding == SeedingType.MembraneBased ? "Membrane channel" : "Channel";
	}

	public override IPreviewViewModel PreviewModel => m_preview;

	public override IToolsViewModel? ToolModel => m_toolsAdapter;

	public SeededRegionGrowingViewModel(Experiment experiment, SeededSegmentationOperation operation)
		: base(experiment, operation)
	{
		// These objects are created before InitializeProperties because the size filter adapter,
		// the region-growing properties and the tools registration all use them.
		m_preview = new Preview(experiment, operation);
		m_toolsAdapter = new ToolsAdapter();
		m_regionGrowingViewModel = new IRegionGrowingViewModel();
		InitializeProperties();
	}

	protected override void DisposeManaged()
	{
		base.DisposeManaged();
		m_preview?.Dispose();
		m_toolsAdapter?.Dispose();
		m_seededChannelAdapter?.Dispose();
		m_regionGrowingViewModel?.Dispose();
		m_sizeFilterToolPreviewAdapter?.Dispose();
	}

	public override void InitializeOperation()
	{
		SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1);
		SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[1], 1);
		SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.MULTICLASS);

		var extent = Operation.GetPrimaryInputPort().Extent;
		// Without an extent, the distance, threshold and size filter keep whatever values the
		// operation already holds.
		if (extent != null)
		{
			Operation.MaximumDistance = DefaultDistance * extent.PixelSize.Minimum;
			Operation.Threshold = IRegionGrowingViewModel.DefaultThreshold(extent);
			Operation.SizeFilter = DefaultAreaInMicroMeter(extent);
		}
	}

	private void InitializeProperties()
	{
		var seedingSeparator = new SeparatorModel { Id = "seedingSeparator", Name = "Seeding", ShowSeparator = false };

		m_seedingMethod = new OptionsPropertyModel<SeedingType>
		{
			Id = "SeedingMethod",
			Name = "Method",
			Description = "The algorithm to be used for seed detection.",
			AvailableTypedOptions = Seedings,
			SelectedTypedOption = Seedings.FindMatchingOrFirst(Operation.SeedingMethod)
		};
		// Besides storing the method, this relabels the channel selector so it reads "Membrane
		// channel" for membrane-based seeding.
		m_seedingMethod.PropertyChanged += Update(nameof(m_seedingMethod.SelectedTypedOption), _ =>
		{
			Operation.SeedingMethod = m_seedingMethod.SelectedTypedOption.Value;
			m_seedingChannel.Name = GetSeedingChannelName(Operation.SeedingMethod);
		});

		// Only one channel can be chosen, so the handler below stores just the first selection; it
		// stores null when nothing is selected.
		m_seedingChannel = new MultipleOptionsPropertyModel<ChannelIdentifierWithComponent>
		{
			Id = "SeedingChannel",
			Name = GetSeedingChannelName(Operation.SeedingMethod),
			OptionType = "Channel",
			Description = "The channel for which to apply seed detection on.",
			MaximumNumberOfOptions = 1
		};
		// The adapter offers the channels of input port 0 and preselects the operation's current
		// seeding channel.
		m_seededChannelAdapter = new ChannelWithComponentAdapter(Operation.InputPorts[0], m_seedingChannel)
		{
			SelectedInputs = new[] { Operation.SeedingChannel }
		};
		m_seedingChannel.PropertyChanged += Update(nameof(m_seedingChannel.SelectedTypedOptions), _ =>
		{
			Operation.SeedingChannel = m_seededChannelAdapter.SelectedInputs?.FirstOrDefault();
		});

		m_seedDetection = new PercentagePropertyModel
		{
			Id = "SeedDetection",
			Name = "Seed Detection",
			Description = "Detecting holes bigger than the given value. \nThe smaller the value is the bigger and less seeds will be detected.\n The bigger the value is the smaller and more seeds will be detected",
			PercentageValue = Operation.SeedDetection
		};
		m_seedDetection.PropertyChanged += Update(nameof(m_seedDetection.PercentageValue), _ =>
		{
			Operation.SeedDetection = m_seedDetection.PercentageValue;
		});

		m_sizeFilter = new UnitRangeSettingPropertyModel
		{
			Id = "SizeFilter",
			Name = "Maximum Area",
			Description = "The range of permitted size, seeds out of this range are filtered out.",
			CanBeDeactivated = true,
			IsActive = Operation.SizeFilterActive,
			Value = Operation.SizeFilter,
		};
		// There is exactly one tool, so Tools[0] below refers to this unit setting tool when it is
		// linked to the preview's "Seeding.Result" output.
		m_sizeFilter.Tools = new IToolModel[] { new UnitSettingToolModel(m_sizeFilter) };
		// One handler serves both IsActive and Value; changes to any other property name are
		// ignored.
		m_sizeFilter.PropertyChanged += Update(args =>
		{
			switch (args.PropertyName)
			{
				case nameof(m_sizeFilter.IsActive):
					Operation.SizeFilterActive = m_sizeFilter.IsActive;
					break;
				case nameof(m_sizeFilter.Value):
					Operation.SizeFilter = m_sizeFilter.Value;
					break;
			}
		});
		m_sizeFilterToolPreviewAdapter = new ToolRequiredPreviewAdapter(m_sizeFilter.Tools[0], m_preview, "Seeding.Result");

		var separator = new SeparatorModel { Id = "regionGrowingSeparator", Name = "Region Growing" };

		// The seeding items come first, then the region-growing separator, then whatever the
		// region-growing view model returns, in the order it returns them.
		Items = new PropertyModelBase[]
	{
			seedingSeparator, m_seedingMethod, m_seedingChannel, m_seedDetection, m_sizeFilter, separator
		}
		.Concat(m_regionGrowingViewModel.InitializeProperties(Operation, m_preview, PropertyViewLayoutContainer, Update))
		.ToArray();

		// Tools are collected from every item, so the region-growing properties' tools are
		// registered as well.
		m_toolsAdapter.AddTools(Items);
	}

	protected override void OperationChanged(string propertyName)
	{
		// This reverses the edit handlers by copying the operation's current state into each
		// model. The region-growing model receives the property name so it can refresh its own
		// items.
		m_seedingMethod.SelectedTypedOption = Seedings.FindMatchingOrFirst(Operation.SeedingMethod);
		m_seededChannelAdapter.SelectedInputs = new[] { Operation.SeedingChannel };
		m_seedingChannel.Name = GetSeedingChannelName(Operation.SeedingMethod);
		m_seedDetection.PercentageValue = Operation.SeedDetection;
		m_sizeFilter.IsActive = Operation.SizeFilterActive;
		m_sizeFilter.Value = Operation.SizeFilter;
		m_regionGrowingViewModel.OperationChanged(Operation, propertyName);
	}
}
