namespace Zenlelio.Micro.Metadata;

/// <summary>Class representing the mean roi chart settings.</summary>
public class MeanRoiRatioChartSettings : MeanRoiSingleChannelChartSettings
{
	/// <summary>Clones this instance and returns an independent copy.</summary>
	/// <returns>An independent copy of this instance.</returns>
	public new MeanRoiRatioChartSettings Clone()
	{
		// The clone gets its values only through AddClonedItems, all of which come from the shared
		// single channel chart settings.
		MeanRoiRatioChartSettings clone = new();

		// Don't use initialization object to initialize the clone so that AddClonedItems is called completely.
		AddClonedItems(clone);

		return clone;
	}
}
