namespace Zenlelio.Micro.Imaging
{
	/// <summary>
	/// ByDimensionality is zero and therefore the default.
	/// </summary>
	public enum ImageSubsetSplitMode
	{
		ByDimensionality = 0,
		BySubBlocks = 1
	}
}
