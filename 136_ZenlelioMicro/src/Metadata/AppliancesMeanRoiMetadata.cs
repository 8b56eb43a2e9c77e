using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Metadata;

/// <summary>Class representing the appliances mean ROI metadata.</summary>
public class AppliancesMeanRoiMetadata : MetadataStore
{
	#region Fields

	/// <summary>
	/// Each section stays null until read or loaded; null means the element is absent, and saving
	/// then removes it.
	/// </summary>
	private MeanRoiViewMode? viewMode;

	private MeanRoiMeasurementSettings? measurementSettings;

	private MeanRoiChartSettings? chartSettings;

	private DisplaySetting? displaySetting;

	private MeanRoiSettings? meanRoiSettings;

	private MeanRoiRatioSettings? meanRoiRatioSettings;

	private ChannelSetting? ratioChannelSetting;

	private MeanRoiRatioChartSettings? meanRoiRatioChartSettings;

	private SingleChannelChartSettingsCollection? singleChannelsChartSettings;

	#endregion Fields

	#region Properties

	/// <summary>Gets a value indicating whether XML element 'ViewMode' already exists.</summary>
	public bool HasViewMode => viewMode != null;

	/// <summary>Gets or sets the 'ViewMode' of mean ROI module.</summary>
	public MeanRoiViewMode ViewMode
	{
		// Reading the property creates an empty section, which flips HasViewMode to true and makes
		// the element saved next time; check the Has property first to avoid that.
		get { return viewMode ??= new(); }
		set { viewMode = value; }
	}

	/// <summary>Gets a value indicating whether XML element 'MeasurementSettings' already exists.</summary>
	public bool HasMeasurementSettings => measurementSettings != null;

	/// <summary>Gets or sets the measurement settings of mean ROI module.</summary>
	public MeanRoiMeasurementSettings MeasurementSettings
	{
		get { return measurementSettings ??= new(); }
		set { measurementSettings = value; }
	}

	/// <summary>Gets or sets the chart settings of mean ROI module.</summary>
	public MeanRoiChartSettings ChartSettings
	{
		get { return chartSettings ??= new(); }
		set { chartSettings = value; }
	}

	/// <summary>Gets a value indicating whether XML element 'ChartSettings' already exists.</summary>
	public bool HasChartSettings => chartSettings != null;

	/// <summary>Gets a value indicating whether XML element 'DisplaySetting' already exists.</summary>
	public bool HasDisplaySetting => displaySetting != null;

	/// <summary>Gets or sets the display setting of mean ROI module.</summary>
	public DisplaySetting DisplaySetting
	{
		get { return displaySetting ??= new(); }
		set { displaySetting = value; }
	}

	/// <summary>Gets a value indicating whether XML element 'MeanRoiSettings' already exists.</summary>
	public bool HasMeanRoiSettings => meanRoiSettings != null;

	/// <summary>Gets or sets the settings of mean ROI module.</summary>
	public MeanRoiSettings MeanRoiSettings
	{
		get { return meanRoiSettings ??= new(); }
		set { meanRoiSettings = value; }
	}

	/// <summary>Gets a value indicating whether XML element 'MeanRoiRatioSettings' already exists.</summary>
	public bool HasMeanRoiRatioSettings => meanRoiRatioSettings != null;

	/// <summary>Gets or sets the ratio settings of mean roi module.</summary>
	public MeanRoiRatioSettings MeanRoiRatioSettings
	{
		get { return meanRoiRatioSettings ??= new(); }
		set { meanRoiRatioSettings = value; }
	}

	/// <summary>Gets a value indicating whether XML element 'RatioChannelSetting' already exists.</summary>
	public bool HasRatioChannelSetting => ratioChannelSetting != null;

	/// <summary>Gets or sets the channel setting of mean roi ratio.</summary>
	public ChannelSetting RatioChannelSetting
	{
		get { return ratioChannelSetting ??= new(); }
		set { ratioChannelSetting = value; }
	}

	/// <summary>Gets a value indicating whether XML element 'MeanRoiRatioChartSettings' already exists.</summary>
	public bool HasMeanRoiRatioChartSettings => meanRoiRatioChartSettings != null;

	/// <summary>Gets or sets the ratio chart settings of mean roi module.</summary>
	public MeanRoiRatioChartSettings MeanRoiRatioChartSettings
	{
		get { return meanRoiRatioChartSettings ??= new(); }

		set { meanRoiRatioChartSettings = value; }
	}

	/// <summary>Gets a value indicating whether XML element 'SingleChannelsChartSettings' already exists.</summary>
	public bool HasSingleChannelsChartSettings => singleChannelsChartSettings != null;

	/// <summary>Gets or sets the 'SingleChannelsChartSettings' of mean ROI module.</summary>
	public SingleChannelChartSettingsCollection SingleChannelsChartSettings
	{
		get { return singleChannelsChartSettings ??= new(); }
		set { singleChannelsChartSettings = value; }
	}

	#endregion Properties

	#region Clone Methods

	/// <summary>Clones this instance and returns an independent copy.</summary>
	/// <returns>An independent copy of this instance.</returns>
	public AppliancesMeanRoiMetadata Clone()
	{
		// The clone is built empty and filled only through AddClonedItems, so base and derived
		// copying both run.
		AppliancesMeanRoiMetadata clone = new();

		// Don't use initialization object to initialize the clone so that AddClonedItems is called completely.
		AddClonedItems(clone);

		return clone;
	}

	#endregion Clone Methods

	#region Overridden Methods

	/// <inheritdoc />
	protected override void AddClonedItems(MetadataStore store)
	{
		base.AddClonedItems(store);

		if (store is AppliancesMeanRoiMetadata clone)
		{
			// Null sections stay null in the clone, so absent elements stay absent when the clone
			// is saved.
			clone.viewMode = viewMode?.Clone();
			clone.measurementSettings = measurementSettings?.Clone();
			clone.chartSettings = chartSettings?.Clone();
			clone.displaySetting = displaySetting?.Clone();
			clone.meanRoiSettings = meanRoiSettings?.Clone();
			clone.meanRoiRatioSettings = meanRoiRatioSettings?.Clone();
			clone.ratioChannelSetting = ratioChannelSetting?.Clone();
			clone.meanRoiRatioChartSettings = meanRoiRatioChartSettings?.Clone();
			clone.singleChannelsChartSettings = singleChannelsChartSettings?.Clone();
		}
	}

	/// <inheritdoc />
	protected override bool LoadSingleElement(IXStorage st1)
	{
		// Elements the base class handles take precedence over the names below.
		if (base.LoadSingleElement(st1))
		{
			return true;
		}

		var elementLoaded = true;

		switch (st1.Name)
		{
			case "ViewMode":
				// Loading goes through the property getter, which creates the section if it was
				// still null.
				st1.LoadElementData(ViewMode);
				break;

			case "MeasurementSettings":
				st1.LoadElementData(MeasurementSettings);
				break;

			case "ChartSettings":
				st1.LoadElementData(ChartSettings);
				break;

			case "DisplaySetting":
				st1.LoadElementData(DisplaySetting);
				break;

			case "MeanRoiSettings":
				st1.LoadElementData(MeanRoiSettings);
				break;

			case "MeanRoiRatioSettings":
				st1.LoadElementData(MeanRoiRatioSettings);
				break;

			case "RatioChannelSetting":
				st1.LoadElementData(RatioChannelSetting);
				break;

			case "MeanRoiRatioChartSettings":
				st1.LoadElementData(MeanRoiRatioChartSettings);
				break;

			case "SingleChannelsChartSettings":
				st1.LoadElementData(SingleChannelsChartSettings);
				break;

			default:
				// Unknown element names report false so the caller can handle or ignore them.
				elementLoaded = false;

				break;
		}

		return elementLoaded;
	}

	/// <inheritdoc />
	protected override void SaveToXmlCore(IXStorage st)
	{
		// Save or remove all child elements
		st.SaveElementDataOrRemoveElement("ViewMode", viewMode);
		// The order here fixes the element order in the saved XML; a null section removes any
		// existing element of that name.
		st.SaveElementDataOrRemoveElement("MeasurementSettings", measurementSettings);
		st.SaveElementDataOrRemoveElement("ChartSettings", chartSettings);
		st.SaveElementDataOrRemoveElement("DisplaySetting", displaySetting);
		st.SaveElementDataOrRemoveElement("MeanRoiSettings", meanRoiSettings);
		st.SaveElementDataOrRemoveElement("MeanRoiRatioSettings", meanRoiRatioSettings);
		st.SaveElementDataOrRemoveElement("RatioChannelSetting", ratioChannelSetting);
		st.SaveElementDataOrRemoveElement("MeanRoiRatioChartSettings", meanRoiRatioChartSettings);
		st.SaveElementDataOrRemoveElement("SingleChannelsChartSettings", singleChannelsChartSettings);
	}

	#endregion Overridden Methods
}
