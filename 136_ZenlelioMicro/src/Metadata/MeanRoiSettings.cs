namespace Zenlelio.Micro.Metadata;

/// <summary>The class representing the mean roi settings.</summary>
public class MeanRoiSettings : MetadataStore
{
	/// <summary>Gets a value indicating whether 'UseAsDefaultSetting' is set.</summary>
	public bool HasUseAsDefaultSetting => HasValue(nameof(UseAsDefaultSetting));

	/// <summary>Gets or sets the value whether we use the mean ROI settings as default or not.</summary>
	public bool UseAsDefaultSetting
	{
		// These settings are not used as default unless explicitly set to true.
		get { return GetValue(nameof(UseAsDefaultSetting), false); }
		set { SetValue(nameof(UseAsDefaultSetting), value); }
	}

	/// <summary>Clones this instance and returns an independent copy.</summary>
	/// <returns>An independent copy of this instance.</returns>
	public new MeanRoiSettings Clone()
	{
		// The clone starts empty and takes the stored value only through AddClonedItems.
		MeanRoiSettings clone = new();

		// Don't use initialization object to initialize the clone so that AddClonedItems is called completely.
		AddClonedItems(clone);

		return clone;
	}
}
