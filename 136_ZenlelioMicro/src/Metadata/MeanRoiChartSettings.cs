namespace Zenlelio.Micro.Metadata;

/// <summary>The class representing the mean ROI chart settings.</summary>
public class MeanRoiChartSettings : MeanRoiSingleChannelChartSettings
{
	/// <summary>Gets a value indicating whether 'XAxisUnit' is set.</summary>
	public bool HasXAxisUnit => HasValue(nameof(XAxisUnit));

	/// <summary>Gets a value indicating whether 'XAxisUnitType' is set.</summary>
	public bool HasXAxisUnitType => HasValue(nameof(XAxisUnitType));

	/// <summary>Gets a value indicating whether 'XAxisScalingType' is set.</summary>
	public bool HasXAxisScalingType => HasValue(nameof(XAxisScalingType));

	/// <summary>Gets a value indicating whether 'TickSettingType' is set.</summary>
	public bool HasTickSettingType => HasValue(nameof(TickSettingType));

	/// <summary>Gets a value indicating whether 'XAxisMinValue' is set.</summary>
	public bool HasXAxisMinValue => HasValue(nameof(XAxisMinValue));

	/// <summary>Gets a value indicating whether 'MaxXAxisMinValue' is set.</summary>
	public bool HasMaxXAxisMinValue => HasValue(nameof(MaxXAxisMinValue));

	/// <summary>Gets a value indicating whether 'XAxisMaxValue' is set.</summary>
	public bool HasXAxisMaxValue => HasValue(nameof(XAxisMaxValue));

	/// <summary>Gets a value indicating whether 'MinXAxisMaxValue' is set.</summary>
	public bool HasMinXAxisMaxValue => HasValue(nameof(MinXAxisMaxValue));

	/// <summary>Gets a value indicating whether 'MaxYAxisLeftMinValue' is set.</summary>
	public bool HasMaxYAxisLeftMinValue => HasValue(nameof(MaxYAxisLeftMinValue));

	/// <summary>Gets a value indicating whether 'MinYAxisMaxValue' is set.</summary>
	public bool HasMinYAxisMaxValue => HasValue(nameof(MinYAxisMaxValue));

	/// <summary>Gets a value indicating whether 'TickSettingMinimum' is set.</summary>
	public bool HasTickSettingMinimum => HasValue(nameof(TickSettingMinimum));

	/// <summary>Gets a value indicating whether 'TickSettingMinimumMin' is set.</summary>
	public bool HasTickSettingMinimumMin => HasValue(nameof(TickSettingMinimumMin));

	/// <summary>Gets a value indicating whether 'TickSettingMinimumMax' is set.</summary>
	public bool HasTickSettingMinimumMax => HasValue(nameof(TickSettingMinimumMax));

	/// <summary>Gets a value indicating whether 'TickSettingMajor' is set.</summary>
	public bool HasTickSettingMajor => HasValue(nameof(TickSettingMajor));

	/// <summary>Gets a value indicating whether 'TickSettingMajorMin' is set.</summary>
	public bool HasTickSettingMajorMin => HasValue(nameof(TickSettingMajorMin));

	/// <summary>Gets a value indicating whether 'ShowMarkerType' is set.</summary>
	public bool HasShowMarkerType => HasValue(nameof(ShowMarkerType));

	/// <summary>Gets a value indicating whether 'ChartsVisibility' is set.</summary>
	public bool HasChartsVisibility => HasValue(nameof(ChartsVisibility));

	/// <summary>Gets a value indicating whether 'UseChannelColor' is set.</summary>
	public bool HasUseChannelColor => HasValue(nameof(UseChannelColor));

	/// <summary>Gets or sets the X axis unit.</summary>
	public string XAxisUnit
	{
		// An unset unit reads as an empty string; HasXAxisUnit tells an unset value from one
		// explicitly set to empty.
		get { return GetValue(nameof(XAxisUnit), string.Empty); }
		set { SetValue(nameof(XAxisUnit), value); }
	}

	/// <summary>Gets or sets the X axis unit type.</summary>
	public string XAxisUnitType
	{
		get { return GetValue(nameof(XAxisUnitType), string.Empty); }
		set { SetValue(nameof(XAxisUnitType), value); }
	}

	/// <summary>Gets or sets the X axis scaling type.</summary>
	public string XAxisScalingType
	{
		get { return GetValue(nameof(XAxisScalingType), string.Empty); }
		set { SetValue(nameof(XAxisScalingType), value); }
	}

	/// <summary>Gets or sets the X axis tick type.</summary>
	public string TickSettingType
	{
		get { return GetValue(nameof(TickSettingType), string.Empty); }
		set { SetValue(nameof(TickSettingType), value); }
	}

	/// <summary>Gets or sets the X axis min value.</summary>
	public double XAxisMinValue
	{
		// Unset axis limits read as 0.0, so a stored zero and a missing value look the same unless
		// the matching Has property is checked.
		get { return GetValue(nameof(XAxisMinValue), 0.0); }
		set { SetValue(nameof(XAxisMinValue), value); }
	}

	/// <summary>Gets or sets the X axis max min value.</summary>
	public double MaxXAxisMinValue
	{
		get { return GetValue(nameof(MaxXAxisMinValue), 0.0); }
		set { SetValue(nameof(MaxXAxisMinValue), value); }
	}

	/// <summary>Gets or sets the X axis max value.</summary>
	public double XAxisMaxValue
	{
		get { return GetValue(nameof(XAxisMaxValue), 0.0); }
		set { SetValue(nameof(XAxisMaxValue), value); }
	}

	/// <summary>Gets or sets the X axis min max value.</summary>
	public double MinXAxisMaxValue
	{
		get { return GetValue(nameof(MinXAxisMaxValue), 0.0); }
		set { SetValue(nameof(MinXAxisMaxValue), value); }
	}

	/// <summary>Gets or sets the Y axis left max min value.</summary>
	public double MaxYAxisLeftMinValue
	{
		get { return GetValue(nameof(MaxYAxisLeftMinValue), 0.0); }
		set { SetValue(nameof(MaxYAxisLeftMinValue), value); }
	}

	/// <summary>Gets or sets the Y axis min max value.</summary>
	public double MinYAxisMaxValue
	{
		get { return GetValue(nameof(MinYAxisMaxValue), 0.0); }
		set { SetValue(nameof(MinYAxisMaxValue), value); }
	}

	/// <summary>Gets or sets the X axis tick minimum value.</summary>
	public int TickSettingMinimum
	{
		// Unset tick values read as 0.
		get { return GetValue(nameof(TickSettingMinimum), default(int)); }
		set { SetValue(nameof(TickSettingMinimum), value); }
	}

	/// <summary>Gets or sets the X axis tick minimum min value.</summary>
	public int TickSettingMinimumMin
	{
		get { return GetValue(nameof(TickSettingMinimumMin), default(int)); }
		set { SetValue(nameof(TickSettingMinimumMin), value); }
	}

	/// <summary>Gets or sets the X axis tick minimum max value.</summary>
	public int TickSettingMinimumMax
	{
		get { return GetValue(nameof(TickSettingMinimumMax), default(int)); }
		set { SetValue(nameof(TickSettingMinimumMax), value); }
	}

	/// <summary>Gets or sets the X axis tick major value.</summary>
	public int TickSettingMajor
	{
		get { return GetValue(nameof(TickSettingMajor), default(int)); }
		set { SetValue(nameof(TickSettingMajor), value); }
	}

	/// <summary>Gets or sets the X axis tick major min value.</summary>
	public int TickSettingMajorMin
	{
		get { return GetValue(nameof(TickSettingMajorMin), default(int)); }
		set { SetValue(nameof(TickSettingMajorMin), value); }
	}

	/// <summary>Gets or sets the value whether the marker type should be shown.</summary>
	public bool ShowMarkerType
	{
		// The marker type is shown by default; only an explicit false hides it.
		get { return GetValue(nameof(ShowMarkerType), true); }
		set { SetValue(nameof(ShowMarkerType), value); }
	}

	/// <summary>Gets or sets the value whether the channel color should be used.</summary>
	public bool UseChannelColor
	{
		// Channel colors are off by default.
		get { return GetValue(nameof(UseChannelColor), false); }
		set { SetValue(nameof(UseChannelColor), value); }
	}

	/// <summary>Gets the charts visibility settings.</summary>
	public IXStorage? ChartsVisibility => OpenChildElement(nameof(ChartsVisibility));

	/// <summary>Clones this instance and returns an independent copy.</summary>
	/// <returns>An independent copy of this instance.</returns>
	public new MeanRoiChartSettings Clone()
	{
		// The clone starts empty and receives everything through AddClonedItems, including values
		// inherited from the base chart settings.
		MeanRoiChartSettings clone = new();

		// Don't use initialization object to initialize the clone so that AddClonedItems is called completely.
		AddClonedItems(clone);

		return clone;
	}
}
