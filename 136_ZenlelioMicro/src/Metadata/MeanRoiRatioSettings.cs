namespace Zenlelio.Micro.Metadata;

/// <summary>The class representing the mean roi ratio settings.</summary>
public class MeanRoiRatioSettings : MetadataStore
{
	/// <summary>Gets a value indicating whether 'SelectedMethod' is set.</summary>
	public bool HasSelectedMethod => HasValue(nameof(SelectedMethod));

	/// <summary>Gets a value indicating whether 'SelectedReferenceChannel1Index' is set.</summary>
	public bool HasSelectedReferenceChannel1Index => HasValue(nameof(SelectedReferenceChannel1Index));

	/// <summary>Gets a value indicating whether 'SelectedReferenceChannel2Index' is set.</summary>
	public bool HasSelectedReferenceChannel2Index => HasValue(nameof(SelectedReferenceChannel2Index));

	/// <summary>Gets a value indicating whether 'SelectedBackgroundCorrection' is set.</summary>
	public bool HasSelectedBackgroundCorrection => HasValue(nameof(SelectedBackgroundCorrection));

	/// <summary>Gets a value indicating whether 'BackgroundCorrectionChannel1' is set.</summary>
	public bool HasBackgroundCorrectionChannel1 => HasValue(nameof(BackgroundCorrectionChannel1));

	/// <summary>Gets a value indicating whether 'BackgroundCorrectionChannel2' is set.</summary>
	public bool HasBackgroundCorrectionChannel2 => HasValue(nameof(BackgroundCorrectionChannel2));

	/// <summary>Gets a value indicating whether 'BackgroundCorrectionFactor1' is set.</summary>
	public bool HasBackgroundCorrectionFactor1 => HasValue(nameof(BackgroundCorrectionFactor1));

	/// <summary>Gets a value indicating whether 'BackgroundCorrectionFactor2' is set.</summary>
	public bool HasBackgroundCorrectionFactor2 => HasValue(nameof(BackgroundCorrectionFactor2));

	/// <summary>Gets a value indicating whether 'AverageFrame' is set.</summary>
	public bool HasAverageFrame => HasValue(nameof(AverageFrame));

	/// <summary>Gets a value indicating whether 'Multiplier' is set.</summary>
	public bool HasMultiplier => HasValue(nameof(Multiplier));

	/// <summary>Gets a value indicating whether 'IsOptionalThreshold' is set.</summary>
	public bool HasIsOptionalThreshold => HasValue(nameof(IsOptionalThreshold));

	/// <summary>Gets a value indicating whether 'OptionalThresholdChannel1' is set.</summary>
	public bool HasOptionalThresholdChannel1 => HasValue(nameof(OptionalThresholdChannel1));

	/// <summary>Gets a value indicating whether 'OptionalThresholdChannel2' is set.</summary>
	public bool HasOptionalThresholdChannel2 => HasValue(nameof(OptionalThresholdChannel2));

	/// <summary>Gets a value indicating whether 'IsRatioClipping' is set.</summary>
	public bool HasIsRatioClipping => HasValue(nameof(IsRatioClipping));

	/// <summary>Gets a value indicating whether 'RatioClipping' is set.</summary>
	public bool HasRatioClipping => HasValue(nameof(RatioClipping));

	/// <summary>Gets a value indicating whether 'RatioReferenceImageName' is set.</summary>
	public bool HasRatioReferenceImageName => HasValue(nameof(RatioReferenceImageName));

	/// <summary>Gets a value indicating whether 'AverageStartFrame' is set.</summary>
	public bool HasAverageStartFrame => HasValue(nameof(AverageStartFrame));

	/// <summary>Gets a value indicating whether 'AverageEndFrame' is set.</summary>
	public bool HasAverageEndFrame => HasValue(nameof(AverageEndFrame));

	/// <summary>Gets a value indicating whether 'BackgroundRoiUniqueName' is set.</summary>
	public bool HasBackgroundRoiUniqueName => HasValue(nameof(BackgroundRoiUniqueName));

	/// <summary>Gets or sets the selected method.</summary>
	public string SelectedMethod
	{
		// An unset method reads as an empty string; use HasSelectedMethod to tell it from an
		// explicit empty value.
		get { return GetValue(nameof(SelectedMethod), string.Empty); }
		set { SetValue(nameof(SelectedMethod), value); }
	}

	/// <summary>Gets or sets the selected reference channel 1 index.</summary>
	public int SelectedReferenceChannel1Index
	{
		// Unset reference channel indexes read as 0, which is the same as a stored first index, so
		// the Has properties are the only way to tell them apart.
		get { return GetValue(nameof(SelectedReferenceChannel1Index), 0); }
		set { SetValue(nameof(SelectedReferenceChannel1Index), value); }
	}

	/// <summary>Gets or sets the selected reference channel 2 index.</summary>
	public int SelectedReferenceChannel2Index
	{
		get { return GetValue(nameof(SelectedReferenceChannel2Index), 0); }
		set { SetValue(nameof(SelectedReferenceChannel2Index), value); }
	}

	/// <summary>Gets or sets the selected background correction.</summary>
	public string SelectedBackgroundCorrection
	{
		get { return GetValue(nameof(SelectedBackgroundCorrection), string.Empty); }
		set { SetValue(nameof(SelectedBackgroundCorrection), value); }
	}

	/// <summary>Gets or sets the background correction channel 1.</summary>
	public int BackgroundCorrectionChannel1
	{
		get { return GetValue(nameof(BackgroundCorrectionChannel1), 0); }
		set { SetValue(nameof(BackgroundCorrectionChannel1), value); }
	}

	/// <summary>Gets or sets the background correction channel 2.</summary>
	public int BackgroundCorrectionChannel2
	{
		get { return GetValue(nameof(BackgroundCorrectionChannel2), 0); }
		set { SetValue(nameof(BackgroundCorrectionChannel2), value); }
	}

	/// <summary>Gets or sets the background correction factor 1.</summary>
	public double BackgroundCorrectionFactor1
	{
		// Correction factors default to 1.0, so an unset factor leaves values unchanged when
		// multiplied.
		get { return GetValue(nameof(BackgroundCorrectionFactor1), 1.0); }
		set { SetValue(nameof(BackgroundCorrectionFactor1), value); }
	}

	/// <summary>Gets or sets the background correction factor 2.</summary>
	public double BackgroundCorrectionFactor2
	{
		get { return GetValue(nameof(BackgroundCorrectionFactor2), 1.0); }
		set { SetValue(nameof(BackgroundCorrectionFactor2), value); }
	}

	/// <summary>Gets or sets the average frame.</summary>
	public int AverageFrame
	{
		// Unset AverageFrame reads as 5, not 0.
		get { return GetValue(nameof(AverageFrame), 5); }
		set { SetValue(nameof(AverageFrame), value); }
	}

	/// <summary>Gets or sets the multiplier.</summary>
	public double Multiplier
	{
		// Defaults to 1.0, a neutral multiplier.
		get { return GetValue(nameof(Multiplier), 1.0); }
		set { SetValue(nameof(Multiplier), value); }
	}

	/// <summary>Gets or sets the value whether the optional threshold is used or not.</summary>
	public bool IsOptionalThreshold
	{
		get { return GetValue(nameof(IsOptionalThreshold), false); }
		set { SetValue(nameof(IsOptionalThreshold), value); }
	}

	/// <summary>Gets or sets the optional threshold channel 1.</summary>
	public int OptionalThresholdChannel1
	{
		get { return GetValue(nameof(OptionalThresholdChannel1), 0); }
		set { SetValue(nameof(OptionalThresholdChannel1), value); }
	}

	/// <summary>Gets or sets the optional threshold channel 2.</summary>
	public int OptionalThresholdChannel2
	{
		get { return GetValue(nameof(OptionalThresholdChannel2), 0); }
		set { SetValue(nameof(OptionalThresholdChannel2), value); }
	}

	/// <summary>Gets or sets the value whether the ratio clipping is used or not.</summary>
	public bool IsRatioClipping
	{
		// Ratio clipping is on by default; with no stored values, clipping is enabled at 10.0.
		get { return GetValue(nameof(IsRatioClipping), true); }
		set { SetValue(nameof(IsRatioClipping), value); }
	}

	/// <summary>Gets or sets the ratio clipping.</summary>
	public double RatioClipping
	{
		get { return GetValue(nameof(RatioClipping), 10.0); }
		set { SetValue(nameof(RatioClipping), value); }
	}

	/// <summary>Gets or sets the ratio reference image name.</summary>
	public string RatioReferenceImageName
	{
		get { return GetValue(nameof(RatioReferenceImageName), string.Empty); }
		set { SetValue(nameof(RatioReferenceImageName), value); }
	}

	/// <summary>Gets or sets the average start frame.</summary>
	public int AverageStartFrame
	{
		// Start and end frames both default to 1, so with nothing stored the range covers one
		// frame, for example 1 to 1.
		get { return GetValue(nameof(AverageStartFrame), 1); }
		set { SetValue(nameof(AverageStartFrame), value); }
	}

	/// <summary>Gets or sets the average end frame.</summary>
	public int AverageEndFrame
	{
		get { return GetValue(nameof(AverageEndFrame), 1); }
		set { SetValue(nameof(AverageEndFrame), value); }
	}

	/// <summary>Gets or sets the background ROI unique name.</summary>
	public string BackgroundRoiUniqueName
	{
		get { return GetValue(nameof(BackgroundRoiUniqueName), string.Empty); }
		set { SetValue(nameof(BackgroundRoiUniqueName), value); }
	}

	/// <summary>Clones this instance and returns an independent copy.</summary>
	/// <returns>An independent copy of this instance.</returns>
	public new MeanRoiRatioSettings Clone()
	{
		// The clone is filled only through AddClonedItems so every stored value is copied.
		MeanRoiRatioSettings clone = new();

		// Don't use initialization object to initialize the clone so that AddClonedItems is called completely.
		AddClonedItems(clone);

		return clone;
	}
}
